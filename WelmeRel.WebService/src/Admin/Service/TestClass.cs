/*
 * Holds a single string, exposed through Prop, which is marked for Privitix serialization.
 */
using Privitix.Web.Services;

namespace WelmeRel.Admin.Service
{
    public class TestClass
    {
        string jj;

        [Privitix.Serialization.Serialize()]
        public string Prop
        {
            get { return jj; }
            set { jj = value; }
        }


    }
}
