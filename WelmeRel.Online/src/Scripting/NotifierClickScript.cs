/*
 * Binds a click script to one event rule and runs it when that rule signals its start, its end or
 * both. The rule's ID is stored as the script's single publisher ID, and the operation list
 * records which of the two signals to handle. Update, inside one transaction, makes the start and
 * end notifiers registered on the rule match the chosen operations. ToBag reads the bindings back
 * from the subscription store, and the template export and import methods carry the rule reference
 * and both flags. GetTestPublisher must run before GetTestArgs, which reuses the rule it loads.
 */
using System;
using System.Collections.Generic;
using Privitix.DAO;
using Privitix.ObjectEvent;
using Privitix.Reflection;
using Privitix.Scripting;
using WelmeRel.Online;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Event;
using WelmeRel.Online.Message;
using WelmeRel.Online.Notification;
using Privitix.ObjectEvent.DAO;
using Privitix.Templating;

namespace WelmeRel.Online.Scripting
{
    [Loadable(
        Description = "Notifier click script")]
    public class NotifierClickScript : ClickScript, ISubscriber
    {
        public override string Kind
        {
            get
            {
                return "Notifier";
            }
        }

        /// <summary>
        /// Operation names come from the notifier classes themselves, so they stay in step with
        /// what those notifiers signal.
        /// </summary>
        public readonly string SignalStart = new SignalStartNotifier().Operation;

        public readonly string SignalEnd = new SignalEndNotifier().Operation;

        List<string> _listOperations = null;

        EventExpressionEvaluator _testEventExpressionEvaluator = null;

        public NotifierClickScript()
            : base()
        {
            // A new instance handles both signals until BindToEvent narrows the list.
            this._listOperations = new List<string>(new string[]{
                SignalStart,
                SignalEnd
            });
        }

        /// <summary>
        /// Replaces the publisher IDs with this one rule and rebuilds the operation list; with both
        /// flags false the list ends up empty.
        /// </summary>
        public void BindToEvent(int iEventExpressionEvaluatorID, bool bPublishBegin, bool bPublishEnd)
        {
            this.EventRuleID = iEventExpressionEvaluatorID;

            this._listOperations.Clear();

            if (bPublishBegin)
            {
                this._listOperations.Add(SignalStart);
            }

            if (bPublishEnd)
            {
                this._listOperations.Add(SignalEnd);
            }
        }

        public override string[] Operations
        {
            get
            {
                return this._listOperations.ToArray();
            }
        }

        public override bool ShouldSpecifyPublishers
        {
            get
            {
                return true;
            }
        }

        public override Type[] PublisherTypes
        {
            get
            {
                return new Type[] { typeof(WelmeRel.Online.Event.EventExpressionEvaluator) };
            }
        }

        /// <summary>
        /// Returns 0 when no publisher is set; the setter replaces any existing IDs with a
        /// one-element array.
        /// </summary>
        private int EventRuleID
        {
            get
            {
                if (this.PublisherIDs.Length == 0)
                    return 0;

                return this.PublisherIDs[0];
            }
            set
            {
                this.PublisherIDs = new int[] { value };
            }
        }

        /// <summary>
        /// strPublisher must be a numeric rule ID, or Int32.Parse throws. The loaded rule is kept
        /// in a field for GetTestArgs.
        /// </summary>
        public override object GetTestPublisher(string strPublisher)
        {
            EventExpressionEvaluatorReader reader = new EventExpressionEvaluatorReader();
            _testEventExpressionEvaluator = reader.GetById(Int32.Parse(strPublisher));
            return _testEventExpressionEvaluator;
        }

        /// <summary>
        /// arrArgs[0] is a user ID. The test message is built from that user's last track point and
        /// device activity, using the first device or an empty device with ID 0.
        /// </summary>
        public override object GetTestArgs(string[] arrArgs)
        {
            GateUser user = new GateUser();
            user.LoadByID(Int32.Parse(arrArgs[0]));

            WelmeRel.Online.Directory.GateUserBag userBag = user.ToBag();

            DeviceBag device = userBag.Devices.Count > 0 ? userBag.Devices[0] : new DeviceBag();

            GateMessage message = new GateMessage(userBag.TrackPoint, (GateMessageRecord[])null, userBag.DeviceActivity, user.ID, device.ID);

            return new NotificationContext(_testEventExpressionEvaluator, user.ID, device.ID, message, null);
        }

        public override void OnEvent(int iSubscriberID, IPublisher sender, string strOperation, object arg)
        {
            // When the publishing rule is being removed, all subscriptions of that rule are
            // dropped instead of running the script.
            if (strOperation == "Removing")
            {
                ObjectEventManager objEventMan = new ObjectEventManager();
                objEventMan.UnsubscribeAll(sender);
            }
            else
            {
                base.OnEvent(iSubscriberID, sender, strOperation, arg);
            }
        }

        public override void Update()
        {
            using (AutoTransaction transaction = new AutoTransaction())
            {
                EventExpressionEvaluatorReader exprEvaluatorReader = new EventExpressionEvaluatorReader();
                EventExpressionEvaluator exprEvaluator = exprEvaluatorReader.GetById(this.EventRuleID);
                // A missing rule is allowed only while this script is marked for removal or being
                // imported.
                if (!this.IsMarkedForRemoval && exprEvaluator == null && !Importing)
                {
                    throw new Exception("Event Rule not found.");
                }

                // Each flag starts as "remove after saving" whenever a notifier already exists; it
                // is cleared below if the operation is still wanted.
                bool bCleanupSignalStart = ObjectEventManagerNotifier.Exists<SignalStartNotifier>(exprEvaluator);

                bool bCleanupSignalEnd = ObjectEventManagerNotifier.Exists<SignalEndNotifier>(exprEvaluator);


                // Example: a start notifier exists and only SignalEnd is selected. The start flag
                // stays true, so the start notifier is cleaned up, and an end notifier is appended
                // if missing. A disabled or removed script appends nothing, so both existing
                // notifiers are cleaned up.
                if (!this.IsMarkedForRemoval && !Disabled)
                {
                    if (this._listOperations.Contains(SignalStart))
                    {
                        if (!bCleanupSignalStart)
                        {
                            ObjectEventManagerNotifier.AppendTo<SignalStartNotifier>(exprEvaluator);
                        }
                        bCleanupSignalStart = false;
                    }

                    if (this._listOperations.Contains(SignalEnd))
                    {
                        if (!bCleanupSignalEnd)
                        {
                            ObjectEventManagerNotifier.AppendTo<SignalEndNotifier>(exprEvaluator);
                        }
                        bCleanupSignalEnd = false;
                    }
                }

                // Saving happens after appending and before cleanup; Commit is reached only if
                // every step here succeeds.
                base.Update();

                if (bCleanupSignalStart)
                {
                    ObjectEventManagerNotifier.Cleanup<SignalStartNotifier>(exprEvaluator);
                }

                if (bCleanupSignalEnd)
                {
                    ObjectEventManagerNotifier.Cleanup<SignalEndNotifier>(exprEvaluator);
                }

                transaction.Commit();
            }
        }

        /// <summary>
        /// Reads bindings from stored subscriptions rather than this instance's fields. When both
        /// signals are bound, the end loop runs last, so its rule ID is the one returned; with no
        /// bindings the ID is 0.
        /// </summary>
        public override ClickScriptBag ToBag()
        {
            int iEventRuleId = 0;
            bool bNotifyntifierStart = false;
            bool bNotifierEnd = false;

            ObjectEventReaderDAO reader = new ObjectEventReaderDAO();
            foreach (SubscriberBag publisherBag in reader.GetPublishers(this, this.SignalStart))
            {
                if (publisherBag.TypeName == typeof(EventExpressionEvaluator).FullName)
                {
                    // We have a match for the event rule that it signals for: start
                    bNotifyntifierStart = true;
                    iEventRuleId = publisherBag.ID;
                }
            }

            foreach (SubscriberBag publisherBag in reader.GetPublishers(this, this.SignalEnd))
            {
                if (publisherBag.TypeName == typeof(EventExpressionEvaluator).FullName)
                {
                    // We have a match for the event rule that it signals for: end
                    bNotifierEnd = true;
                    iEventRuleId = publisherBag.ID;
                }
            }

            return new NotifierClickScriptBag(ID, BOType, ApplicationID, Name, Script, Disabled, RunAsUserID, ScriptAppID, new ScriptEditorContextManager().Load(this), iEventRuleId, bNotifyntifierStart, bNotifierEnd);
        }

        public override void ExportObjectDataXML(Privitix.Templating.TemplateXmlWriter writer, Privitix.Templating.TemplateExportContext context)
        {
            base.ExportObjectDataXML(writer, context);

            // Relies on ToBag returning a NotifierClickScriptBag; the rule ID is then exported as
            // a template GUID, not a raw database ID.
            NotifierClickScriptBag exportedObject = (NotifierClickScriptBag)this.ToBag();

            writer.WriteValue("EventRuleRef", context.GetGuid(exportedObject.NotifierEventRuleID, typeof(EventExpressionEvaluatorWriter).FullName));
            writer.WriteValue("NotifierStart", exportedObject.NotifierStart);
            writer.WriteValue("NotifierEnd", exportedObject.NotifierEnd);
        }

        public override void ImportObjectDataXML(TemplateXmlNode node, TemplateImportContext context)
        {
            base.ImportObjectDataXML(node, context);
            EventExpressionEvaluatorWriter importedEventRule = 
                    (EventExpressionEvaluatorWriter)context.GetRef(new Guid(node.ReadValue<string>("EventRuleRef")), true);

            // If the referenced rule cannot be resolved, the publisher IDs are cleared and the
            // operation list is left as it was.
            if (importedEventRule != null)
            {
                this.BindToEvent(importedEventRule.ID, node.ReadValue<bool>("NotifierStart"), node.ReadValue<bool>("NotifierEnd"));
            }
            else
            {
                this.PublisherIDs = new int[] { };
            }
        }
    }
}
