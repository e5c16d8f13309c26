/*
 * Defines a tab page base class whose selected flag lives in view state, and a container that
 * holds a list of these pages. A page's flag is keyed by its UniqueID, so it survives postbacks.
 * The container's SelectedItem finds the first page whose flag is set. Setting SelectedItem clears
 * that page's flag and then sets the flag on the given page when it is in Items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI.WebControls;
using System.Web.UI;
using System.ComponentModel;
using System.Drawing.Design;
using Privitix.Web.UI;

namespace WelmeRel.WebControls
{
    public abstract class TabContent : UserControlBase, INamingContainer
    {
        public abstract string Title { get; }
        public abstract void Load();

        /// <summary>
        /// Reads false until a value has been stored under this control's UniqueID.
        /// </summary>
        public bool Selected
        {
            get { return ViewState[this.UniqueID] == null ? false : (bool)ViewState[this.UniqueID]; }
            set { ViewState[this.UniqueID] = value; }
        }
    }

    [PersistenceMode(PersistenceMode.InnerDefaultProperty)]
    public class TabContentContainer : WebControl, INamingContainer
    {
        #region Attribute
        protected MultiView m_mvContent = null;
        #endregion
        #region Property
        private List<TabContent> m_ListTabContent;
        private ITemplate m_ItemTemplate;

        [TemplateContainer(typeof(TabContent))]
        [TemplateInstance(TemplateInstance.Single)]
        [PersistenceMode(PersistenceMode.InnerDefaultProperty)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public ITemplate ItemTemplate
        {
            get { return m_ItemTemplate; }
            set { m_ItemTemplate = value; }
        }

        [PersistenceMode(PersistenceMode.InnerDefaultProperty)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public List<TabContent> Items
        {
            get { return m_ListTabContent; }
            set { m_ListTabContent = value; }
        }
        #endregion
        #region Method
        protected override void CreateChildControls()
        {
            base.CreateChildControls();
            
        }

        public void Bind()
        {
            m_Bind();           
        }

        private void m_Bind()
        {
        
        }

        public TabContent SelectedItem
        {
            get
            {
                // Returns the first page whose Selected flag is set, or null when no page is
                // selected.
                return Items.Find(tc =>
                        {
                            return tc.Selected;
                        });
            }
            set
            {
                // Only the first selected page is cleared, so if more than one page was flagged,
                // the others stay selected.
                TabContent tc = SelectedItem;
                if (tc != null)
                    tc.Selected = false;
                // A page not found in Items leaves nothing selected once the old selection has
                // been cleared.
                int iIndex = Items.IndexOf(value);
                if (iIndex != -1)
                    Items[iIndex].Selected = true;
            }
        }

        /// <summary>
        /// Searches only the pages in Items by their ID, not their child controls, and returns null
        /// when no page matches.
        /// </summary>
        public override System.Web.UI.Control FindControl(string id)
        {
            return Items.Find(tc => tc.ID == id);
        }

        #endregion


    }
}
