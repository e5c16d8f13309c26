/*
 * A serializable reference from a script app to a business object, identified by its ID and full
 * CLR type name. `Create` loads the object from its type name and ID before wrapping it.
 */
using System;

using Privitix.Scripting;
using Privitix.DAO;

namespace WelmeRel.Online.Scripting
{
    #region ScriptAppReference
    [Privitix.Serialization.Serialize]
    public class ScriptAppReference
    {
        public ScriptAppReference( IScriptAppReferable item, bool bExplicit )
        {
            ID = item.ID;
            Type = item.FriendlyTypeName;
            BOType = item.GetType().FullName;
            Name = item.Name;
            Explicit = bExplicit;
        }

        public static ScriptAppReference Create( int iID, string strBOType, bool bExplicit )
        {
            // The object is created from its type name and loaded by ID. A loaded type that is not
            // `IScriptAppReferable` raises an `ArgumentException`.
            BOItem item = (BOItem)BOBase.CreateObject( strBOType );
            item.LoadByID( iID );
            IScriptAppReferable referable = item as IScriptAppReferable;
            if ( referable != null )
            {
                return new ScriptAppReference( referable, bExplicit );
            }
            else
            {
                throw new ArgumentException( strBOType + " is not IScriptAppReferable", strBOType );
            }
        }

        /// <summary>
        /// Serialized under the key "refId".
        /// </summary>
        [Privitix.Serialization.Serialize("refId")]
        public int ID { get; private set; }

        [Privitix.Serialization.Serialize]
        public string Type { get; private set; }

        [Privitix.Serialization.Serialize]
        public string Name { get; private set; }

        [Privitix.Serialization.Serialize]
        public bool Explicit { get; private set; }

        /// <summary>
        /// Not serialized, but still part of equality.
        /// </summary>
        public string BOType { get; private set; }

        public override bool Equals( object obj )
        {
            ScriptAppReference oCompareAgainst = obj as ScriptAppReference;

            // Two references are equal when ID and business object type match. Name, Type and
            // Explicit are ignored.
            return oCompareAgainst != null && ID == oCompareAgainst.ID && BOType == oCompareAgainst.BOType;
        }
        public override int GetHashCode()
        {
            // Hashes the same two fields as `Equals`. For example, ID 5 and type "X" hash the
            // string "5#X".
            return ( ID + "#" + BOType ).GetHashCode();
        }
    }
    #endregion ScriptAppReference
}
