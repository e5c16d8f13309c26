using System;
using Privitix.DAO;
using Privitix.Reflection;
using WelmeRel.Online;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Message.DAO;
using NLog;
using WelmeRel.Online.DAO;

namespace WelmeRel.Online.Message
{
    /// <summary>
    /// Base class for all rule types.
    /// </summary>
    public abstract class Rule: TypeInstance
    {
        /// <summary>
        /// Gets the ObjDAo object as a RuleDAOSQL object
        /// </summary>
        protected abstract RuleDAOSQL ObjDAO { get; }

        #region Constructors
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="bEnable">Specifies if rule is enabled or not</param>
        /// <param name="iExecOrder">Rule execution order</param>
        public Rule(bool bEnable, int iExecOrder)
        {
            // These setters write straight into the DAO through ObjDAO, which the subclass creates
            // lazily.
            Enabled = bEnable;
            ExecutionOrder = iExecOrder;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public Rule()
        {
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets and sets the name of this rule
        /// </summary>
        public virtual string Name
        {
            get { return this.ObjDAO.Name; }
            set { this.ObjDAO.Name = value; }
        }

        /// <summary>
        /// Gets or sets the description to this rule.
        /// </summary>
        public virtual string Description
        {
            get { return this.ObjDAO.Description; }
            set { this.ObjDAO.Description = value; }
        }

        /// <summary>
        /// Gets or sets wether this rule is enabled or not.
        /// </summary>
        public virtual bool Enabled
        {
            get { return this.ObjDAO.Enabled; }
            set { this.ObjDAO.Enabled = value; }
        }

        /// <summary>
        /// Gets or sets the execution order.
        /// </summary>
        public virtual int ExecutionOrder
        {
            get { return this.ObjDAO.ExecutionOrder; }
            set { this.ObjDAO.ExecutionOrder = value; }
        }

        /// <summary>
        /// Gets or sets the ruleChain.
        /// </summary>
        public abstract RuleChain Chain
        {
            get;
            set;
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Loads the values from a LoadableType object.
        /// </summary>
        /// <param name="args">The LoadableType object with the values.</param>
        public override void Load(LoadableType args)
        {
            // The column names must match the rule table: name, description, enabled,
            // rule_chain_id, exe_order.
            ObjDAO.SetId(args.InstanceID);
            ObjDAO.Name = args.GetString("name");
            ObjDAO.Description = args.GetString("description");
            ObjDAO.Enabled = args.GetBool("enabled");
            ObjDAO.ChainId = args.GetInteger("rule_chain_id");
            ObjDAO.ExecutionOrder = args.GetInteger("exe_order");
        }

        /// <summary>
        /// Loads the values by ID.
        /// </summary>
        /// <param name="iID">The ID to load values by.</param>
        public override void LoadByID(int iID)
        {
            ObjDAO.LoadByID(iID);
        }

        /// <summary>
        /// Updates the rule.
        /// </summary>
        public override void Update()
        {
            // A rule without a chain, id below 1, is put into the default chain before saving so
            // it is never stored unattached.
            if (ObjDAO.ChainId < 1)
                Chain = CreateDefaultChain();

            base.Update();       
        }

        /// <summary>
        /// To String
        /// </summary>
        /// <returns>Name of rule</returns>
        public override string ToString()
        {
            return String.Format("[Name: {0}, Type: {1}]", Name, GetType());
        }

        #endregion

        protected abstract RuleChain CreateDefaultChain();
    }
}
