/*
 * A click script kind keyed "Command" that subscribes to CommandTag publishers for the "Completed"
 * operation and needs an explicit list of linked tags. AuthorizeRun checks both the tag's
 * application and the user carried in the event arguments. GetTestPublisher and GetTestArgs build
 * a matching tag and argument array from a command name and a user ID. Export and import carry the
 * linked tags as template GUID references and turn them back into PublisherIDs.
 */
using System;
using System.Collections.Generic;
using Privitix.Reflection;
using Privitix.Directory;
using Privitix.Templating;

namespace WelmeRel.Online.Scripting
{
    [Loadable(Description = "Command click script")]
    public class CommandClickScript : ClickScript
    {
        public override String Kind
        {
            get { return "Command"; }
        }

        public override Type[] PublisherTypes
        {
            get { return new Type[] { typeof(CommandTag) }; }
        }

        public override String[] Operations
        {
            get { return new String[] { "Completed" }; }
        }

        /// <summary>
        /// Expects oPublisher to be a CommandTag and arg to be an object array whose element at
        /// index 1 is a GateUserBag, the shape GetTestArgs returns; any other shape fails with an
        /// invalid cast or an index error. The application check runs before the user check.
        /// </summary>
        public override void AuthorizeRun(Session session, object oPublisher, string strOperation, object arg)
        {
            CommandTag commandTag = (CommandTag)oPublisher;
            AssertApplicationID(session, commandTag.ApplicationID);           

            object[] arrArgs = (object[])arg;
            WelmeRel.Online.Directory.GateUserBag user = (WelmeRel.Online.Directory.GateUserBag)arrArgs[1];
            AssertUserAccess(session, user.Id);

        }

        /// <summary>
        /// Returning true makes the base PublisherIDs getter load IDs and its setter accept them,
        /// so Update subscribes once per linked tag for each operation.
        /// </summary>
        public override bool ShouldSpecifyPublishers
        {
            get
            {
                return true;
            }
        }

        public override object GetTestPublisher(string strCommandName)
        {
            // Get a command that would set off this click script
            WelmeRel.Online.Command.GateCmdReader commandReader = new WelmeRel.Online.Command.GateCmdReader();
            // The 'as' cast turns a command that is not an OutgoingCmd into null, so an unknown
            // name and a non-outgoing command both end in the same error.
            WelmeRel.Online.Command.Outgoing.OutgoingCmd command = commandReader.GetByProtocolAndName("WelmeRel", strCommandName, true) as WelmeRel.Online.Command.Outgoing.OutgoingCmd;
            if (command == null)
            {
                throw new Exception("You must enter a valid command name.");
            }
            CommandTagReader commandTagReader = new CommandTagReader();
            CommandTag commandTag = null;
            // Keeps the last tag enumerated. When several command tags in the session's
            // application share this command, the one the reader returns last is used.
            foreach (CommandTag tag in commandTagReader.GetByCommandAndApplication(command.ID, Session.CurrentSession.ApplicationID))
            {
                commandTag = tag;
            }
            if (commandTag == null)
            {
                throw new Exception("Command '" + strCommandName +"' must be assigned to a Command Tag to run the script.");
            }

            return commandTag;
        }

        public override object GetTestArgs(string[] arrArgs)
        {

            // Get a command that would set off this click script
            WelmeRel.Online.Command.GateCmdReader commandReader = new WelmeRel.Online.Command.GateCmdReader();
            // arrArgs[0] is the command name and arrArgs[1] the user ID as text. For example,
            // {name, "42"} yields the command and user 42, while "0", "-3" or "abc" all fail as
            // not selected.
            WelmeRel.Online.Command.Outgoing.OutgoingCmd command = commandReader.GetByProtocolAndName("WelmeRel", arrArgs[0], true) as WelmeRel.Online.Command.Outgoing.OutgoingCmd;
            if (command == null)
            {
                throw new Exception("You must enter a valid command name.");
            }

            int iUserID = -1;
            if (!int.TryParse(arrArgs[1], out iUserID) || iUserID <= 0)
            {
                throw new Exception("User not selected.");
            }
            
            WelmeRel.Online.Directory.GateUserReader gateUserReader = new WelmeRel.Online.Directory.GateUserReader();


            // The order of the array matters: AuthorizeRun reads the user from index 1. The user
            // is the first GateUserBag the reader returns for this single ID.
            return new object[] { command, Privitix.Collections.Enumerable.First<WelmeRel.Online.Directory.GateUserBag>(gateUserReader.GetUsersByIDs(new int[] { iUserID }, 0, -1)) };
        }

        public override void  ExportObjectDataXML(TemplateXmlWriter writer, TemplateExportContext context)
        {
 	         base.ExportObjectDataXML(writer, context);

             // Each linked publisher ID is written as the GUID the export context gives it under
             // CommandTagWriter's type name. The reference is therefore stored as a GUID rather
             // than a database ID, and import resolves it back.
             writer.WriteStartElement("CommandTagRefs");

             foreach (int id in this.PublisherIDs)
             {
                 writer.WriteValue(
                         "CommandTagRef", 
                         context.GetGuid(id, typeof(CommandTagWriter).FullName)
                     );
             }

             writer.WriteEndElement();
        }


        public override void  ImportObjectDataXML(TemplateXmlNode node, TemplateImportContext context)
        {
 	         base.ImportObjectDataXML(node, context);

             List<int> list = new List<int>();
             // Resolves each CommandTagRef GUID through the import context to the imported
             // CommandTagWriter and collects its database ID, keeping the order of the refs in the
             // XML.
             foreach (TemplateXmlNode containerNode in node.SelectNodes("ggs:CommandTagRefs/ggs:CommandTagRef"))
             {
                CommandTagWriter item = (CommandTagWriter)context.GetRef(new Guid(containerNode.ReadValue<string>()), true);
                list.Add(((Privitix.DAO.BOItem)item).ID);
             }

             // Assigning through the property marks the IDs as set, so the base getter will not
             // reload them from the database, and Update then subscribes to exactly these tags.
             this.PublisherIDs = list.ToArray();
        }
    }
}
