/*
 * Defines a click script that one app's script can trigger by a label, the pipe's only operation.
 * The publisher carries the script-app ID of the sender, and AuthorizeRun refuses a run when that
 * ID equals this script's own ScriptAppID. ToBag reads the stored label back from the subscription
 * store, and OnEvent reloads the script's stored state before evaluating it.
 */
using Privitix;
using Privitix.Directory;
using Privitix.ObjectEvent;
using Privitix.ObjectEvent.DAO;
using Privitix.Reflection;
using Privitix.Scripting;
using Jayrock.Json;
using Jayrock.Json.Conversion;
using NLog;
using System;
using System.ComponentModel;
using System.Web;

namespace WelmeRel.Online.Scripting
{
    [Loadable(
        Description = "Pipe click script")]
    public class PipeClickScript : ClickScript
    {
        public override string Kind
        {
            get
            {
                return "Pipe";
            }
        }
        public override Type[] PublisherTypes
        {
            get 
            { 
                return new Type[]{typeof(PipeClickScriptPublisher)};
            }
        }

        /// <summary>
        /// Used as the single operation name; a null label yields an array holding one null.
        /// </summary>
        public string PipeLabel
        {
            get; 
            set;
        }

        public override string[] Operations
        {
            get
            {
                return new string[]{ this.PipeLabel };
            }
        }

        public string Result
        {
            get;
            internal set;
        }

        public override void AuthorizeRun(Session session, object oPublisher, string strOperation, object arg)
        {
            if ((oPublisher as PipeClickScriptPublisher).FromScriptAppID == this.ScriptAppID)
            {
                throw new ScriptingException("Triggering a PipeClickScript from a script in the same App is not allowed.");
            }
        }

        public override object GetTestPublisher(string strPublisherName)
        {
            // The test publisher reports script-app ID 0, so the same-app check rejects it only
            // when this script's ScriptAppID is also 0.
            return new PipeClickScriptPublisher(0);
        }

        /// <summary>
        /// With null args the test argument is the two-character text of an empty JSON string;
        /// otherwise only the first argument is used.
        /// </summary>
        public override object GetTestArgs(string[] arrArgs)
        {
            if (arrArgs == null)
            {
                return "\"\""; // Send an empty string
            }
            else
            {
                return arrArgs[0];
            }
        }

        /// <summary>
        /// Takes the first operation stored for publisher ID 0 of the pipe publisher type. With
        /// none stored, the label is a fresh random GUID, so repeated calls differ.
        /// </summary>
        public override ClickScriptBag ToBag()
        {
            string outgoingPipeLabel = Guid.NewGuid().ToString();
            ObjectEventReaderDAO reader = new ObjectEventReaderDAO();

            foreach (string operation in reader.GetOperations(0, typeof(PipeClickScriptPublisher), this.ID, this.GetType()))
            {
                outgoingPipeLabel = operation;
                break;
            }

            return new PipeClickScriptBag(ID, BOType, ApplicationID, Name, Script, Disabled, RunAsUserID, ScriptAppID, new ScriptEditorContextManager().Load(this), outgoingPipeLabel);
        }

        public override void OnEvent(int iSubscriberID, IPublisher sender, string strOperation, object arg)
        {
            // Loads this instance's state from the store by subscriber ID, replacing whatever it
            // held, before evaluating.
            LoadByID(iSubscriberID);
            EvaluateScript(sender, strOperation, arg);
        }

        private static Logger _nlog = LogManager.GetCurrentClassLogger();
    }

    public class PipeClickScriptPublisher : Privitix.ObjectEvent.IPublisher, Privitix.ObjectEvent.ISignalError
    {
        private int _iFromScriptAppID;

        public PipeClickScriptPublisher(int iFromScriptAppID)
        {
            _iFromScriptAppID = iFromScriptAppID;
        }

        public int ID
        {
            get
            {
                // Always 0, which is the publisher ID ToBag uses when looking up the stored label.
                return 0;
            }
        }

        public int FromScriptAppID
        {
            get
            {
                return _iFromScriptAppID;
            }
        }

        public void OnError(Exception ex, string strOperation)
        {
            // Rethrows for every operation, so pipe failures reach the code that signalled.
            throw ex;
        }
    }

}
