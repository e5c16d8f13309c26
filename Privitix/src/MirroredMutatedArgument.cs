using System;
using System.Collections.Generic;
using Jayrock.Json;
using Jayrock.Json.Conversion;
using NLog;
using Privitix.Reflection;
using Privitix.Serialization;

namespace Privitix
{
    /// <summary>
    /// Serializable Mutated argument used for have mutation information transported between nodes.
    /// </summary>
    [Serialize]
    public sealed class MirroredMutatedArgument : IJsonImportable
    {
        private static readonly NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();
        private Dictionary<string, object> m_diArguments = new Dictionary<string,object>();
        public MirroredMutatedArgument()
        {
        }
        /// <summary>
        /// creates a new instance of MirroredMutatedArgument using the sender as the source for class information
        /// </summary>
        /// <param name="sender"></param>
        public MirroredMutatedArgument(IMirrored sender)
        {
            // These two names are all ApplyChange needs to create a fresh instance of the sender's
            // type on the receiving node.
            Type type = sender.GetType();
            this.TypeName = type.FullName;
            this.AssemblyName = type.Assembly.GetName().Name;
        }

        [Serialize]
        public string TypeName { get; private set; }
        [Serialize]
        public string AssemblyName { get; private set; }
        /// <summary>
        /// Gets the mutated argument collection.
        /// </summary>
        [Serialize]
        public Dictionary<string, object> Arguments
        {
            get { return m_diArguments; }
            private set { m_diArguments = value; }
        }
        /// <summary>
        /// Allows fluent addition of new values to this argument instance
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public MirroredMutatedArgument AddArgument(string key, object value)
        {
            // Uses the indexer, so adding an existing key overwrites its value instead of
            // throwing.
            m_diArguments[key] = value;
            return this;
        }
        /// <summary>
        /// Gets a the typed value asociated to the key given as argument. If the key does not exist, a default(T)
        /// will be returned.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="key"></param>
        /// <returns></returns>
        public T GetArgument<T>(string key)
        {
            // Returns default(T) when the key is missing or when conversion throws
            // InvalidCastException. Other conversion errors still propagate. For example, a stored
            // "42" read as int gives 42, but "abc" throws FormatException.
            var value = default(T);
            object objValue;
            if (m_diArguments.TryGetValue(key, out objValue))
            {
                try
                {
                    value = (T) Convert.ChangeType(objValue, typeof (T));
                }
                catch (InvalidCastException)
                {
                }
            }
            return value;
        }
        /// <summary>
        /// Implementation of the IJsonImportable
        /// </summary>
        /// <param name="context"></param>
        /// <param name="reader"></param>
        public void Import(ImportContext context, JsonReader reader)
        {
            // Fills this instance in place from the reader.
            Serialization.Json.Deserialize(this, reader);
        }
        /// <summary>
        /// propagates the changes
        /// </summary>
        /// <exception cref="System.InvalidCastException">If the generated instance can not be cast to the IMirrored type.</exception>
        /// <exception cref="System.MissingMethodException">if the constructor can not be found</exception>
        /// <exception cref="System.TypeLoadException">if the type can not be found in the assembly</exception>
        public void ApplyChange()
        {
            try
            {
                
                //create a new instance of the type, so we have a new
                //instance, not the singleton object, even if the Item has one.

                IMirrored iMirrored = TypeManager.CreateInstance(this.AssemblyName, this.TypeName) as IMirrored;
                // If the created type does not implement IMirrored, the cast yields null and this
                // call throws NullReferenceException. That exception is logged and rethrown below.
                iMirrored.HasMutated(this);
                
            }
            catch (Exception oExcep)
            {
                m_nlog.ErrorException(oExcep.GetType().ToString(), oExcep);

                m_nlog.Error("Failed to apply propagated changes for: Type: {0}, Data: {1}",this,this.ToJSONString());
                // A bare throw keeps the original exception and stack trace for the caller.
                throw;
            }
        }
        /// <summary>
        /// Generates a string presentation of this object.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // For example, AssemblyName "Privitix" and TypeName "Privitix.Foo" give
            // "Privitix.Privitix.Foo".
            return this.AssemblyName + "." + this.TypeName;
        }
        /// <summary>
        /// Converts this object to a JSON string representation and returns the string
        /// </summary>
        /// <returns>A JSON String.</returns>
        public string ToJSONString()
        {
            return Serialization.Json.ToJson(this);
        }
    }
}
