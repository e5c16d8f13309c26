/*
 * Manages a list of collapsible items as either a step-by-step wizard or an accordion, swapping
 * each item's header between normal, expanded and disabled templates. CreateChildControls rebuilds
 * the hierarchy on every request: CreateTemplates wraps each item in header, footer and navigation
 * containers and restores its state from ID lists kept in ViewState. MoveTo, ExpandItem,
 * CollapseItem, DisableItem and EnableItem set the item flags, redraw headers and update those
 * lists, which is how state survives postbacks. Commands bubbling up from child controls become
 * ItemExpand, ItemCollapse, NextItem and PreviousItem events, which change no item themselves.
 */
using System;
using System.Web.UI;
using System.Collections;
using System.Web.UI.WebControls;
using System.Collections.Generic;
using System.ComponentModel;

namespace WelmeRel.WebControls
{
    /// <summary>
    /// As a naming container, it prefixes the IDs of its items and template controls with its own
    /// ID, so they stay unique when several instances share a page.
    /// </summary>
    [ToolboxData("<{0}:AccordionWizard runat='server'></{0}:AccordionWizard>")]
    public class AccordionWizard : CompositeControl, INamingContainer
    {
        /// <summary>
        /// Chooses how MoveTo treats the other items and which header set is used; Wizard is the
        /// default because an unset ViewState entry converts to 0.
        /// </summary>
        public enum FlowMode
        {
            Wizard,
            Accordion,
            /// <summary>
            /// Unmanged: MoveTo only expands the target and leaves the rest alone, and headers come
            /// from AccordionHeaders as in Accordion mode.
            /// </summary>
            Unmanged
        }

        #region Definitions
        /// <summary>
        /// Holds the three header templates for one mode; the control keeps one instance for Wizard
        /// mode and one for every other mode.
        /// </summary>
        [ToolboxData("<{0}:Header runat='server'></{0}:Header>")]
        public class Header : CompositeControl, INamingContainer
        {
            /// <summary>
            /// Div that a template is instantiated into; its Item property lets binding expressions
            /// in the template reach the item it belongs to.
            /// </summary>
            public class AccordionTemplateContainer : System.Web.UI.HtmlControls.HtmlGenericControl, INamingContainer
            {
                private AccordionItem m_Item;
                private int m_iIndex;

                public AccordionTemplateContainer(AccordionItem item)
                    : base("div")
                {
                    this.m_Item = item;
                }

                public AccordionItem Item
                {
                    get { return this.m_Item; }
                }
            }

            /// <summary>
            /// Distinct type named as the TemplateContainer of the header templates, so Container
            /// in their binding expressions has this type.
            /// </summary>
            public class HeaderTemplateContainer : AccordionTemplateContainer
            {
                public HeaderTemplateContainer(AccordionItem item)
                    : base(item)
                {
                }
            }

            /// <summary>
            /// Instantiated into an item's header when it is collapsed; TemplateInstance.Multiple
            /// allows the fresh instantiation that each redraw performs.
            /// </summary>
            [TemplateContainer(typeof(HeaderTemplateContainer)), PersistenceMode(PersistenceMode.InnerProperty), TemplateInstance(TemplateInstance.Multiple)]
            public ITemplate HeaderTemplate
            {
                get { return m_HeaderTemplate; }
                set { m_HeaderTemplate = value; }
            }

            /// <summary>
            /// Instantiated into an item's header while it is expanded.
            /// </summary>
            [TemplateContainer(typeof(HeaderTemplateContainer)), PersistenceMode(PersistenceMode.InnerProperty), TemplateInstance(TemplateInstance.Multiple)]
            [Bindable(true)]
            public ITemplate ExpandedHeaderTemplate
            {
                get { return m_ExpandedHeaderTemplate; }
                set { m_ExpandedHeaderTemplate = value; }
            }

            /// <summary>
            /// Instantiated into the header while an item is disabled, replacing whichever of the
            /// other two was shown.
            /// </summary>
            [TemplateContainer(typeof(HeaderTemplateContainer)), PersistenceMode(PersistenceMode.InnerProperty), TemplateInstance(TemplateInstance.Multiple)]
            [Bindable(true)]
            public ITemplate DisabledHeaderTemplate
            {
                get { return m_DisabledHeaderTemplate; }
                set { m_DisabledHeaderTemplate = value; }
            }

            private ITemplate m_ExpandedHeaderTemplate;
            private ITemplate m_DisabledHeaderTemplate;
            private ITemplate m_HeaderTemplate;
        }
        #endregion

        #region Events
        /// <summary>
        /// Raised from OnBubbleEvent for the matching command names; subscribers get the original
        /// CommandEventArgs and must call MoveTo or the expand and collapse methods themselves.
        /// </summary>
        public event EventHandler<CommandEventArgs> ItemExpand;
        public event EventHandler<CommandEventArgs> ItemExpanded;
        public event EventHandler<CommandEventArgs> ItemCollapse;
        public event EventHandler<CommandEventArgs> ItemCollapsed;
        public event EventHandler<CommandEventArgs> NextItem;
        public event EventHandler<CommandEventArgs> PreviousItem;
        #endregion

        #region Properties
        /// <summary>
        /// Created lazily by the read-only properties below and never assigned from outside.
        /// </summary>
        private Header m_WizardHeader;
        private Header m_AccordionHeader;

        /// <summary>
        /// Created on first read, so Items never returns null; as an inner property it is filled
        /// from the control's markup content.
        /// </summary>
        private List<AccordionItem> items = null;
        [PersistenceMode(PersistenceMode.InnerProperty)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public List<AccordionItem> Items
        {
            get
            {
                if (items == null) items = new List<AccordionItem>();
                return items;
            }
        }

        [PersistenceMode(PersistenceMode.InnerProperty)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public Header WizardHeaders 
        {
            // Read-only and created on first use, as Style properties are: Mono's page compiler
            // fills the templates of a read-only inner property on the existing instance (a
            // writable one of a Control type gets uncompilable code).
            get { return m_WizardHeader ?? (m_WizardHeader = new Header()); }
        }

        /// <summary>
        /// Same lazy pattern as WizardHeaders; every mode other than Wizard, Unmanged included,
        /// draws its headers from this set.
        /// </summary>
        [PersistenceMode(PersistenceMode.InnerProperty)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public Header AccordionHeaders 
        {
            get { return m_AccordionHeader ?? (m_AccordionHeader = new Header()); }
        }

        /// <summary>
        /// Kept in ViewState under this control's ID plus "_mode", so it survives postbacks;
        /// setting it does not redraw headers already shown.
        /// </summary>
        public FlowMode Mode
        {
            get { return (FlowMode)Convert.ToInt32(ViewState[this.ID + "_mode"]); }
            set { ViewState[this.ID + "_mode"] = (int)value; }
        }
        #endregion

        #region Functions
        /// <summary>
        /// Items are matched by ID, not by reference. In Wizard mode with items A, B, C, D and
        /// MoveTo(C), A and B are collapsed but stay enabled, C is expanded, and D is collapsed and
        /// disabled, so earlier steps stay reachable while later ones are locked. If no item
        /// matches, every item ends up collapsed and enabled.
        /// </summary>
        public void MoveTo(AccordionItem item)
        {
            if (this.Mode == FlowMode.Wizard)
            {
                // Turns true at the target, so every item after it takes the disable branch.
                bool bStop = false;
                foreach (AccordionItem i in Items)
                {
                    if (item.ID == i.ID)
                    {
                        bStop = true;
                        ExpandItem(i);
                        EnableItem(i);
                    }
                    else
                    {
                        if (!bStop)
                        {
                            CollapseItem(i);
                            EnableItem(i);
                        }
                        else
                        {
                            CollapseItem(i);
                            DisableItem(i);
                        }
                    }
                }
            }
            else if (this.Mode == FlowMode.Accordion)
            {
                // Accordion mode keeps one item open; enabled and disabled state is left as it
                // was.
                foreach (AccordionItem i in Items)
                {
                    if (item.ID == i.ID)
                        ExpandItem(i);
                    else
                        CollapseItem(i);
                }
            }
            else
                ExpandItem(item);
        }

        #region Expand
        /// <summary>
        /// Marks the item expanded and visible and rebuilds its header from the expanded template
        /// of the current mode's header set, which must be set or InstantiateIn fails on null.
        /// </summary>
        public void ExpandItem(AccordionItem expandItem)
        {
            if (expandItem == null)
                throw new ArgumentNullException("expandItem cannot be null");

            expandItem.Expanded = true;
            expandItem.Visible = true;
            // Clearing first keeps repeated calls from stacking copies of the template.
            expandItem.Header.Controls.Clear();

            if (Mode == FlowMode.Wizard)
            {
                this.WizardHeaders.ExpandedHeaderTemplate.InstantiateIn(expandItem.Header);
                // Navigation is shown only in Wizard mode.
                expandItem.Navigation.Visible = true;
            }
            else
            {
                this.AccordionHeaders.ExpandedHeaderTemplate.InstantiateIn(expandItem.Header);
                expandItem.Navigation.Visible = false;
            }

            // The footer is rebuilt only when the item has a FooterTemplate, and is then added to
            // the item's own controls.
            if (expandItem.FooterTemplate != null)
            {
                expandItem.Footer.Controls.Clear();
                expandItem.FooterTemplate.InstantiateIn(expandItem.Footer);
                expandItem.Controls.Add(expandItem.Footer);
            }

            // Binding runs after instantiation so expressions in the new header resolve against
            // its container's Item.
            expandItem.Header.DataBind();

            
            // ExpandedItems and CollapsedItems stay disjoint: the ID joins ExpandedItems and
            // NewExpandedItems once and is removed from CollapsedItems.
            if (!ExpandedItems.Contains(expandItem.ID))
            {
                NewExpandedItems.Add(expandItem.ID);
                ExpandedItems.Add(expandItem.ID);
            }

            CollapsedItems.Remove(expandItem.ID);
        }

        /// <summary>
        /// Expands and enables every item, whatever the Mode.
        /// </summary>
        public void ExpandAll()
        {
            foreach (AccordionItem i in Items)
            {
                ExpandItem(i);
                EnableItem(i);
            }
        }
        #endregion

        #region Collapse
        /// <summary>
        /// Collapses every item but leaves enabled and disabled flags as they are.
        /// </summary>
        public void CollapseAll()
        {
            foreach (AccordionItem i in this.Items)
                CollapseItem(i);
        }

        /// <summary>
        /// Mirror of ExpandItem: hides the item, draws the mode's plain HeaderTemplate and moves
        /// its ID from ExpandedItems to CollapsedItems; footer and navigation are not touched.
        /// </summary>
        public void CollapseItem(AccordionItem collapseItem)
        {
            if (collapseItem == null)
                throw new ArgumentNullException("collapseItem cannot be null");

            collapseItem.Expanded = false;
            collapseItem.Visible = false;
            collapseItem.Header.Controls.Clear();

            if (Mode == FlowMode.Wizard)
                this.WizardHeaders.HeaderTemplate.InstantiateIn(collapseItem.Header);
            else
                this.AccordionHeaders.HeaderTemplate.InstantiateIn(collapseItem.Header);

            collapseItem.Header.DataBind();

            if (!CollapsedItems.Contains(collapseItem.ID))
            {
                NewCollapsedItems.Add(collapseItem.ID);
                CollapsedItems.Add(collapseItem.ID);
            }

            ExpandedItems.Remove(collapseItem.ID);
        }
        #endregion

        #region Disable
        /// <summary>
        /// Sets the flag and swaps in the disabled header but does not change Expanded or Visible,
        /// so the item keeps its current open or closed state.
        /// </summary>
        public void DisableItem(AccordionItem disabledItem)
        {
            if (disabledItem == null)
                throw new ArgumentNullException("disableItem cannot be null");

            disabledItem.Disabled = true;
            disabledItem.Header.Controls.Clear();

            if (Mode == FlowMode.Wizard)
                this.WizardHeaders.DisabledHeaderTemplate.InstantiateIn(disabledItem.Header);
            else
                this.AccordionHeaders.DisabledHeaderTemplate.InstantiateIn(disabledItem.Header);

            disabledItem.Header.DataBind();

            if (!DisabledItems.Contains(disabledItem.ID))
            {
                NewDisabledItems.Add(disabledItem.ID);
                DisabledItems.Add(disabledItem.ID);
            }

            EnabledItems.Remove(disabledItem.ID);
        }
        #endregion

        #region Enable
        /// <summary>
        /// Only clears the flag and moves the ID between lists; unlike DisableItem it does not
        /// redraw the header, which changes only when ExpandItem or CollapseItem runs next.
        /// </summary>
        public void EnableItem(AccordionItem enabledItem)
        {
            if (enabledItem == null)
                throw new ArgumentNullException("enabledItem cannot be null");

            enabledItem.Disabled = false;

            if (!EnabledItems.Contains(enabledItem.ID))
            {
                NewEnabledItems.Add(enabledItem.ID);
                EnabledItems.Add(enabledItem.ID);
            }

            DisabledItems.Remove(enabledItem.ID);
        }
        #endregion

        /// <summary>
        /// Returns the first item whose Title equals strTitle exactly, or null when none does.
        /// </summary>
        public AccordionItem GetItem(string strTitle)
        {
            return Items.Find(delegate(AccordionItem i) { return i.Title == strTitle; });
        }
        #endregion

        #region Expand/Collapse Persistence

        /// <summary>
        /// Each list is created in ViewState on first read and holds item IDs; ExpandedItems is
        /// stored under the key arrSelected. The plain lists carry state across postbacks for
        /// CreateTemplates, while the New lists are emptied in CreateChildControls and so only hold
        /// IDs that entered a state since then.
        /// </summary>
        private ArrayList ExpandedItems
        {
            get { if (ViewState["arrSelected"] == null) { ViewState["arrSelected"] = new ArrayList(); } return ViewState["arrSelected"] as ArrayList; }
        }

        private ArrayList NewExpandedItems
        {
            get { if (ViewState["NewExpandedItems"] == null) { ViewState["NewExpandedItems"] = new ArrayList(); } return ViewState["NewExpandedItems"] as ArrayList; }
        }

        private ArrayList CollapsedItems
        {
            get { if (ViewState["CollapsedItems"] == null) { ViewState["CollapsedItems"] = new ArrayList(); } return ViewState["CollapsedItems"] as ArrayList; }
        }

        private ArrayList NewCollapsedItems
        {
            get { if (ViewState["NewCollapsedItems"] == null) { ViewState["NewCollapsedItems"] = new ArrayList(); } return ViewState["NewCollapsedItems"] as ArrayList; }
        }

        private ArrayList DisabledItems
        {
            get { if (ViewState["DisabledItems"] == null) { ViewState["DisabledItems"] = new ArrayList(); } return ViewState["DisabledItems"] as ArrayList; }
        }

        private ArrayList NewDisabledItems
        {
            get { if (ViewState["NewDisabledItems"] == null) { ViewState["NewDisabledItems"] = new ArrayList(); } return ViewState["NewDisabledItems"] as ArrayList; }
        }

        private ArrayList EnabledItems
        {
            get { if (ViewState["EnabledItems"] == null) { ViewState["EnabledItems"] = new ArrayList(); } return ViewState["EnabledItems"] as ArrayList; }
        }

        private ArrayList NewEnabledItems
        {
            get { if (ViewState["NewEnabledItems"] == null) { ViewState["NewEnabledItems"] = new ArrayList(); } return ViewState["NewEnabledItems"] as ArrayList; }
        }
        #endregion

        #region Creating Controls
        /// <summary>
        /// Rebuilds the item hierarchy from Items: each item gets fresh header, footer and
        /// navigation containers, an Index counted from 0, and its header container is added just
        /// before it so the header renders above it. State is then restored from the ViewState
        /// lists: a disabled ID wins over an expanded one, and an ID found in neither list is
        /// collapsed, so new items start closed.
        /// </summary>
        protected void CreateTemplates(bool dataBound)
        {

            int iItemCount = 0;
            foreach (AccordionItem item in Items)
            {
                Header.HeaderTemplateContainer headerContainer = new Header.HeaderTemplateContainer(item);

                AccordionItem.AccordionTemplateContainer footerContainer =
                            new AccordionItem.AccordionTemplateContainer(item);

                AccordionItem.AccordionTemplateContainer navContainer =
                            new AccordionItem.AccordionTemplateContainer(item);

                item.Index = iItemCount++;
                item.Header = headerContainer;
                item.Footer = footerContainer;
                item.Navigation = navContainer;

                Controls.Add(headerContainer);
                Controls.Add(item);
                
                if (DisabledItems.Contains(item.ID))
                {
                    DisableItem(item);
                }
                else
                {
                    if (ExpandedItems.Contains(item.ID))
                    {
                        ExpandItem(item);
                    }
                    else
                    {
                        CollapseItem(item);
                    }
                }
                // Runs after the state methods, so it sees the restored flags.
                item.BindProperties();
            }

            
        }

        /// <summary>
        /// The New lists are emptied before rebuilding, so they only gather IDs recorded by this
        /// build and by calls later in the request.
        /// </summary>
        protected override void CreateChildControls()
        {
            NewExpandedItems.Clear();
            NewCollapsedItems.Clear();

            NewDisabledItems.Clear();
            NewEnabledItems.Clear();

            // Clearing lets a second call rebuild instead of duplicating children.
            Controls.Clear();
            this.CreateControlHierarchy(false);

            this.ChildControlsCreated = true;
        }

        protected void CreateControlHierarchy(bool dataBind)
        {
            CreateTemplates(dataBind);
        }

        /// <summary>
        /// Each item's errors are cleared before the base binding runs, so errors from an earlier
        /// pass do not carry over.
        /// </summary>
        public override void DataBind()
        {
            foreach (AccordionItem i in this.Items)
                i.ClearErrors();

            base.DataBind();
        }

        protected override void Render(HtmlTextWriter writer)
        {
            if (Site != null && Site.DesignMode)
            {
                // this triggers a recreation of the control hierarchy.
                this.ChildControlsCreated = false;

                // In some cases the control has not been properly
                // initialized if it wasn't added thru the IDE toolbox,
                // making the conversion fail.

                this.EnsureChildControls();

                try
                {
                    OnPreRender(System.EventArgs.Empty);
                }
                catch
                {
                    // do nothing, ensuring that the control is properly shown.
                }
            }

            // Calls BindProperties on every item again just before rendering, after event handlers
            // have had a chance to change item state.
            PrepareControlHierarchy();

            base.Render(writer);
        }

        protected void PrepareControlHierarchy()
        {
            foreach(AccordionItem i in this.Items)
                i.BindProperties();
        }
        #endregion

        #region Events
        /// <summary>
        /// Command names are compared lower-cased, so Expand and EXPAND both match; other commands
        /// and non-command events are ignored here. The event is then always passed to the base
        /// implementation instead of being marked handled.
        /// </summary>
        protected override bool OnBubbleEvent(object source, EventArgs args)
        {
            
            if (args is CommandEventArgs)
            {
                CommandEventArgs ce = ((CommandEventArgs)args);
                switch (ce.CommandName.ToLowerInvariant())
                {
                    case "expand":
                        OnItemExpand(ce);
                        break;
                    case "collapse":
                        OnItemCollapse(ce);
                        break;
                    case "nextitem":
                        OnNextItem(ce);
                        break;
                    case "previousitem":
                        OnPreviousItem(ce);
                        break;
                }
            }
            return base.OnBubbleEvent(source, args);
        }

        /// <summary>
        /// Each of these raise methods invokes its event, with this control as sender, only when it
        /// has subscribers.
        /// </summary>
        protected virtual void OnItemExpand(CommandEventArgs e)
        {
            if (this.ItemExpand != null)
                this.ItemExpand(this, e);
        }

        protected virtual void OnItemExpanded(CommandEventArgs e)
        {
            if (this.ItemExpanded != null)
                this.ItemExpanded(this, e);
        }

        protected virtual void OnItemCollapse(CommandEventArgs e)
        {
            if (this.ItemCollapse != null)
                this.ItemCollapse(this, e);
        }

        protected virtual void OnItemCollapsed(CommandEventArgs e)
        {
            if (this.ItemCollapsed != null)
                this.ItemCollapsed(this, e);
        }

        protected virtual void OnNextItem(CommandEventArgs e)
        {
            if (this.NextItem != null)
                this.NextItem(this, e);
        }

        protected virtual void OnPreviousItem(CommandEventArgs e)
        {
            if (this.PreviousItem != null)
                this.PreviousItem(this, e);
        }
        #endregion
    }
}
