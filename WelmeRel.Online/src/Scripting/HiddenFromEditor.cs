/*
 * Attribute that marks methods and properties to keep out of an editor listing, either always or
 * only when the current session lacks a named application privilege. The static IsAppliedTo
 * overloads read it back through reflection.
 */
using System;
using System.Reflection;
using Privitix.Directory;

namespace WelmeRel.Online.Scripting
{
        [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property, Inherited = false, AllowMultiple = false)]
        public class HiddenFromEditor : Attribute
        {
                /// <summary>
                /// Stays true for the parameterless form, so a bare attribute always hides.
                /// </summary>
                private bool m_bHide = true;

                public HiddenFromEditor()
                {
                }

                public HiddenFromEditor(string strPrivilege)
                {
                        // Evaluated when reflection builds the attribute instance, so the
                        // privilege is checked against the session that is current at lookup time.
                        m_bHide = !Session.CurrentSession.CheckApplicationPrivilege(strPrivilege);
                }

                public static bool IsAppliedTo(MethodInfo m)
                {
                        // GetType and property accessor methods (get_ and set_) count as hidden
                        // whether or not they carry the attribute.
                        if (m.Name == "GetType")
                                return true;

                        if (m.Name.StartsWith("get_"))
                                return true;

                        if (m.Name.StartsWith("set_"))
                                return true;

                        object[] attributes = m.GetCustomAttributes(typeof(HiddenFromEditor), false);

                        if (attributes.Length > 0)
                        {
                                return ((HiddenFromEditor)attributes[0]).m_bHide;
                        }

                        return false;
                }

                public static bool IsAppliedTo(PropertyInfo p)
                {
                        object[] attributes = p.GetCustomAttributes(typeof(HiddenFromEditor), false);

                        if (attributes.Length > 0)
                        {
                                return ((HiddenFromEditor)attributes[0]).m_bHide;
                        }

                        return false;
                }
        }
}
