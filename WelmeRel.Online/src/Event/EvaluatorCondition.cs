/*
 * Defines the abstract base for conditions attached to event expression evaluators. Pre-conditions
 * are checked against a rule context, the current message and its handle, and post-conditions
 * against an event writer and the rule context. The name is stored in the condition's SQL DAO
 * object, the observer hooks do nothing unless overridden, and every subclass must supply its own
 * equality, hash and control path. Template export and import carry the name, so subclasses that
 * override them call the base to keep it.
 */
using Privitix.Reflection;
using Privitix.Reflection.Web;
using WelmeRel.Online.Event.DAO;
using WelmeRel.Online.Message;
using Privitix.Templating;

namespace WelmeRel.Online.Event
{
    [BaseType]
    public abstract class EvaluatorCondition : TypeInstance, ILoadableASCX, ILoadable, ITemplate, IEventExpressionEvaluatorObserver
    {
        public string Name
        {
            get
            {
                return this.DAOBase.Name;
            }
            set
            {
                this.DAOBase.Name = value;
            }
        }

        protected virtual EvaluatorConditionDAOSQL DAOBase
        {
            get
            {
                return (EvaluatorConditionDAOSQL)base.DaoBaseObject;
            }
        }

        public abstract string VirtualASCXFilePath { get; }

        public virtual void OnNew(EventExpressionEvaluator evaluator)
        {
        }

        public virtual void OnUpdated(EventExpressionEvaluator evaluator)
        {
        }

        public virtual void OnRemoved()
        {
        }

        public abstract override bool Equals(object obj);

        public abstract override int GetHashCode();

        protected override int ParentObjectID
        {
            get
            {
                // A new reader is created and queried by this condition's ID on every read; the
                // result is not cached.
                var reader = new EventExpressionEvaluatorReader();
                return reader.GetApplicationByEvaluatorCondition(ID);
            }
        }

        protected override string ParentObjectType
        {
            get
            {
                return "WelmeRel.VehicleTracker.VehicleTrackerApplication";
            }
        }

        public virtual void ExportObjectDataXML(TemplateXmlWriter writer, TemplateExportContext context)
        {
            writer.WriteValue("Name", this.Name);
        }

        public virtual void ImportObjectDataXML(TemplateXmlNode node, TemplateImportContext context)
        {
            Name = node.ReadValue<string>("Name");
        }
    }

    public abstract class EvaluatorPostCondition : EvaluatorCondition, IPostCondition
    {
        public abstract bool Evaluate(GateEventWriter evt, ApplicationRuleContext ruleContext);
    }

    public abstract class EvaluatorPreCondition : EvaluatorCondition, IPreCondition
    {
        public abstract bool Evaluate(ApplicationRuleContext ruleContext, GateMessage gateMessageCurrent, GateMessageHandle messageHandle);
    }
}
