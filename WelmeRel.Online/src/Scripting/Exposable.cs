/*
 * Base for objects handed to scripts. The default JSON output reflects over the public instance
 * properties of the runtime type. Nested Exposables are written recursively and other values
 * through Jint's converter. A stack of the objects being written is used to reject cycles.
 * ToString and the Jayrock Export hook both use the same writer, and CreateJsArray wraps CLR
 * sequences for scripts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Jayrock.Json;
using Jayrock.Json.Conversion;
using Jint.Native;
using Jint.Json;

namespace WelmeRel.Online.Scripting
{
    public abstract class Exposable : IJsonExportable
    {
        [EditorDescription("Object as JSON string.")]
        public virtual string toJSON()
        {
            using (System.IO.StringWriter sw = new System.IO.StringWriter())
            using (JsonWriter writer = new JintJsonWriter(sw))
            {
                WriteJson(writer, new Stack());
                return writer.ToString();
            }
        }

        [HiddenFromEditor]
        public override string ToString()
        {
            return this.toJSON();
        }

        protected virtual void WriteJson(JsonWriter writer, Stack objectsInScope)
        {
            // Throws if this object is already on the stack, meaning a property chain leads back
            // to it. Because o is typed Object, the comparison is by reference.
            foreach (Object o in objectsInScope)
            {
                if (o == this)
                    throw new InvalidOperationException("Converting circular structure to JSON");
            }

            // Pushed before writing and popped after the closing brace, so one object may appear
            // in several sibling properties but not inside itself.
            objectsInScope.Push(this);
            writer.WriteStartObject();

            System.Reflection.PropertyInfo[] piProps =
                GetType().GetProperties(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);

            foreach (System.Reflection.PropertyInfo propInfo in piProps)
            {
                // Indexers are skipped because they cannot be read without arguments.
                if (propInfo.GetIndexParameters().Length != 0)
                {
                    continue;
                }

                writer.WriteMember(propInfo.Name);
                try
                {
                    // Every public property getter runs here, including inherited ones, and a
                    // getter that throws aborts the whole export.
                    Object o = propInfo.GetValue(this, null);
                    if (o is Exposable)
                    {
                        (o as Exposable).WriteJson(writer, objectsInScope);
                    }
                    else
                    {
                        Jint.Json.JsonConverter.ExportValue(o, writer, new List<object>());
                    }
                }
                catch (Exception exc)
                {
                    // Reflection wraps getter failures in TargetInvocationException, so the inner
                    // exception is rethrown to surface the getter's own error.
                    if (exc.InnerException != null)
                        throw exc.InnerException;
                    else
                        throw;
                }
            }
            writer.WriteEndObject();
            objectsInScope.Pop();
        }

        protected JsArray CreateJsArray(IEnumerable enumerable, IGlobal global)
        {
            if (global == null)
                throw new ArgumentNullException("global");

            // Always returns an array, which is empty when enumerable is null. Elements are
            // wrapped with WrapClr and stored at indices 0, 1, 2 and so on, in enumeration order.
            JsArray outArray = global.ArrayClass.New();
            if (enumerable != null)
            {
                int i = 0;
                foreach (object o in enumerable)
                    outArray.put(i++, global.WrapClr(o));
            }
            return outArray;
        }

        [HiddenFromEditor]
        public override bool Equals(object obj)
        {
            return base.Equals(obj);
        }

        [HiddenFromEditor]
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        [HiddenFromEditor]
        public virtual void Export(ExportContext ec, JsonWriter writer)
        {
            // Starts with an empty stack, so cycle detection covers only this export.
            this.WriteJson(writer, new Stack());
        }
    }
}
