/*
 * Serializable view of a failed login for display. It copies the fields of a FailedLoginBag but
 * replaces the password with a HasPassword flag.
 */
using System;
using Privitix.Serialization;
using Privitix.Web;

namespace WelmeRel.Online.UnknownDevice
{
        [Serialize()]
        public class FailedLoginViewBag : ViewBag
        {
                /// <summary>
                /// Leaves every property at its default.
                /// </summary>
                public FailedLoginViewBag()
                {

                }

                /// <summary>
                /// A null bag throws NullReferenceException on the first property read.
                /// </summary>
                public FailedLoginViewBag(FailedLoginBag failedLoginBag)
                {
                        // Every field except the password is copied unchanged.
                        this.FailedLoginID = failedLoginBag.FailedLoginID;
                        this.FailedLoginDate = failedLoginBag.FailedLoginDate;
                        this.ProtocolStringID = failedLoginBag.ProtocolStringID;
                        this.Port = failedLoginBag.Port;
                        this.Transport = failedLoginBag.Transport;
                        this.ClientAddress = failedLoginBag.ClientAddress;
                        this.Domain = failedLoginBag.Domain;
                        this.Username = failedLoginBag.Username;

                        // Null and empty both give false, so the password text itself is never
                        // copied into the view.
                        this.HasPassword = !String.IsNullOrEmpty(failedLoginBag.Password);
                }

                /// <summary>
                ///  Id of the failed login
                /// </summary>
                [Serialize("id")]
                public int FailedLoginID { get; set; }

                [Serialize()]
                public DateTime FailedLoginDate { get; set; }

                [Serialize()]
                public string ProtocolStringID { get; set; }

                [Serialize()]
                public int Port { get; set; }

                [Serialize()]
                public string Transport { get; set; }
                
                [Serialize()]
                public string ClientAddress { get; set; }

                [Serialize()]
                public string Domain { get; set; }

                [Serialize()]
                public string Username { get; set; }

                /// <summary>
                /// True when the recorded attempt included a non-empty password.
                /// </summary>
                [Serialize()]
                public bool HasPassword { get; set; }
        }
}
