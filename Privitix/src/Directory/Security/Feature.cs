using System;
using System.Collections.Generic;

namespace Privitix.Directory.Security
{
    /// <summary>
    /// Represents a privilege. A privilege can be checked or unchecked and points to a collection of business objects if the privilege is instance-based.
    /// </summary>
    public class Feature
    {
        /// <summary>
        /// Configures a privilege with a check state.
        /// </summary>
        /// <param name="p">The privilege object</param>
        /// <param name="bChecked">The check state of the privilege object.</param>
        public Feature(Privilege p, bool? bChecked)
        {
            this.Privilege = p;
            this.Checked = bChecked;
            // Objects starts empty on every feature, so callers can add to it without a null
            // check; the setter can still replace it.
            this.Objects = new FeatureObjectCollection();
        }

        /// <summary>
        /// Sets or gets the privilege object
        /// </summary>
        public Privilege Privilege
        {
            get;
            set;
        }
        
        /// <summary>
        /// Sets or gets the check state of the privilege
        /// </summary>
        public bool? Checked
        {
            get;
            set;
        }

        /// <summary>
        /// Object level access. If the privilege is application-wide (the <see cref="Privilege.SupportInstanceLevelAccess"/> property returns <c>false</c>), then this collection remains empty.
        /// </summary>
        public FeatureObjectCollection Objects
        {
            get;
            set;
        }

        /// <summary>
        /// Add a business object with a check state to the application level privilege.
        /// </summary>
        public FeatureObject AddObject(IBORepresentation bor, bool bChecked)
        {
            // Duplicates are not checked, so adding the same business object twice gives two
            // entries.
            return this.Objects.Add(bor, bChecked);
        }

        /// <summary>
        /// Generates a string representation of this instance.
        /// </summary>
        /// <returns>The name of the represented business object.</returns>
        public override string ToString()
        {
            // Example: privilege "Edit" with objects named A and B gives "Edit: A, B"; with no
            // objects it gives just "Edit".
            return this.Privilege.Name + 
                (this.Objects.Count > 0 
                    ? ": " + string.Join(", ", this.Objects.ConvertAll(o => o.Name).ToArray()) 
                    : "");
        }
    }

    /// <summary>
    /// A collection of feature objects ( business object + state)
    /// </summary>
    public class FeatureObjectCollection : List<FeatureObject>
    {
        /// <summary>
        /// Adds a business object with a checked state to the collection
        /// </summary>
        /// <param name="bor">The business object</param>
        /// <param name="bChecked">The checked state of the business object</param>
        /// <returns>The added feature object</returns>
        public FeatureObject Add(IBORepresentation bor, bool bChecked)
        {
            // Unlike FeatureCollection.Add, this always appends a new entry even when the same
            // business object is already present.
            FeatureObject valueToAdd = new FeatureObject(bor, bChecked);
            this.Add(valueToAdd);
            return valueToAdd;
        }
    }

    /// <summary>
    /// Represents a business object in the owner privilege object.
    /// </summary>
    public class FeatureObject : IBORepresentation
    {
        /// <summary>
        /// Configures a business object with a checked state.
        /// </summary>
        /// <param name="bor">The business object</param>
        /// <param name="bChecked">The checked state of the business object</param>
        public FeatureObject(IBORepresentation bor, bool bChecked)
        {
            this.Object = bor;
            this.Checked = bChecked;
        }

        /// <summary>
        /// The business object
        /// </summary>
        public IBORepresentation Object
        {
            get;
            set;
        }

        /// <summary>
        /// The checked state of the business object.
        /// </summary>
        public bool Checked
        {
            get;
            set;
        }

        /// <summary>
        /// Business object ID
        /// </summary>
        public int ID
        {
            // ID, Name, Description and RepresentingBOType all pass through to the wrapped object
            // and throw if Object is null.
            get { return this.Object.ID; }
        }

        /// <summary>
        /// Business object name
        /// </summary>
        public string Name
        {
            get { return this.Object.Name; }
        }

        /// <summary>
        /// Business object description
        /// </summary>
        public string Description
        {
            get { return this.Object.Description; }
        }

        /// <summary>
        /// Type of the business object
        /// </summary>
        public Type RepresentingBOType
        {
            get { return this.Object.RepresentingBOType; }
        }
    }
}
