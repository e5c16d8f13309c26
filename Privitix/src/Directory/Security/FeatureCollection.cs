using System;
using System.Collections.Generic;

namespace Privitix.Directory.Security
{
    /// <summary>
    /// Contains a collection of privilege (feature) objects
    /// </summary>
    public class FeatureCollection : List<Feature>
    {
        /// <summary>
        /// Adds a privilege object with a check state to the collection
        /// </summary>
        /// <param name="p">The privilege to add to the collection</param>
        /// <param name="bChecked">The check state of the privilege object: <b>true</b> to enable the privilege, otherwise <b>false</b>.</param>
        /// <returns>A privilege object</returns>
        public Feature Add(Privilege p, bool? bChecked)
        {
            // Lookup is by privilege name ignoring case, so "Edit" and "edit" share one entry and
            // the first one added wins.
            Feature valueToAdd = this.Find(
                delegate(Feature f)
                {
                    // This throws if a stored feature or the passed privilege has a null name.
                    return f.Privilege.Name.Equals(p.Name, StringComparison.InvariantCultureIgnoreCase);
                });

            // When the name is already present, the existing feature is returned and bChecked is
            // ignored, so a later call cannot change its state.
            if (valueToAdd == null)
            {
                valueToAdd = new Feature(p, bChecked);
                this.Add(valueToAdd);
            }

            return valueToAdd;
        }
    }
}
