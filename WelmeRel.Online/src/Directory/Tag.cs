/*
 * Keeps an abstract Tag type in this namespace whose only member is a constructor that hands all
 * four values to the Privitix.Directory.Tag constructor.
 */
using System;
using Privitix.Directory;
using Privitix.Serialization;
using Privitix.DAO;

namespace WelmeRel.Online.Directory
{
    /// <summary>
    /// Apart from its attributes and namespace, the type adds nothing to its base.
    /// </summary>
    [Obsolete("Use: Privitix.Directory.Tag")]
	[SerializeAttribute()]
    public abstract class Tag : Privitix.Directory.Tag  
	{
        /// <summary>
        /// Konstruktor.
        /// </summary>
        /// <param name="iID">Tag-ID.</param>
        /// <param name="strName">Tag-namn.</param>
        /// <param name="strDescription">Tag-beskrivning.</param>
        /// <param name="iApplicationID">Tag-programmet.</param>
        public Tag(int iID, string strName, string strDescription, int iApplicationID)
            : base(iID, strName, strDescription, iApplicationID) { }
    }
}
