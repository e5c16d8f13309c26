/*
 * Defines one section of an accordion: a composite control that builds its body from ItemTemplate
 * and its navigation area from NavigationTemplate when child controls are created, and that
 * collects validation errors for the section. Expanded, Disabled and the error list are kept in
 * view state under keys built from the control ID. The title, CSS classes, index and the header,
 * footer and navigation containers are plain fields, so they hold only what was set during the
 * current request. BindProperties is called from inside the assembly once the header is assigned;
 * it passes every stored error to each ErrorControl found under the header and picks the header's
 * CSS class by severity.
 */
using System;
using System.Web.UI.WebControls;
using System.Web.UI;
using System.Collections.Generic;
using static WelmeRel.WebControls.AccordionWizard.Header;
using System.Collections;
using Privitix.Validation;

namespace WelmeRel.WebControls
{
	//first level data container

    [ToolboxData("<{0}:AccordionItem runat='server'></{0}:AccordionItem>")]
    public class AccordionItem : CompositeControl, INamingContainer
    {
        /// <summary>
        /// Naming container that templates are instantiated into; template markup reaches the
        /// owning section through Item.
        /// </summary>
        public class AccordionTemplateContainer : CompositeControl, INamingContainer
		{
			 private AccordionItem m_item;

			 public AccordionTemplateContainer(AccordionItem item)
			 {
				 this.m_item = item;
			 }

			 public AccordionItem Item {
				 get{
					 return this.m_item;
				 }
			 }
		}

		private ITemplate m_AccordionItemTemplate;
		private ITemplate m_NavigationTemplate;
		private ITemplate m_FooterTemplate;
		
		private string m_strTitle = String.Empty;
		private AccordionItem.AccordionTemplateContainer m_footer;
		private AccordionItem.AccordionTemplateContainer m_navigation;
		private HeaderTemplateContainer m_header;
		private int m_iIndex;
		private string m_strWarnCss;
		private string m_strErrorCss;
		private string m_strCss;

		public string Title {
		 get{
			 return this.m_strTitle;
			}
		 set{
			 this.m_strTitle = value;
			}
		}
		
	    /// <summary>
	    /// Convert.ToBoolean turns a missing view state entry into false, so a section reads as
	    /// collapsed until set. The key includes ID, so a value stored before ID changes cannot be
	    /// found under the new key.
	    /// </summary>
	    public bool Expanded {
			get{
                return Convert.ToBoolean(this.ViewState[this.ID + "_expanded"]);
			}
			set{
			    this.ViewState[this.ID + "_expanded"] = value;
			}
		}

        /// <summary>
        /// Stored and defaulted exactly like Expanded, under its own ID-based key.
        /// </summary>
        public bool Disabled
        {
            get
            {
                return Convert.ToBoolean(this.ViewState[this.ID + "_disabled"]);
            }
            set
            {
                this.ViewState[this.ID + "_disabled"] = value;
            }
        }

		/// <summary>
		/// ArrayList.Contains compares with Equals, so adding an equal error twice stores it once.
		/// </summary>
		public void AddError(Privitix.Validation.ValidationError error){
			if(!Errors.Contains(error)){
				Errors.Add(error);
			}
		}
				
		public void ClearErrors(){
            Errors.Clear();
		}

		/// <summary>
		/// Creates the list on first access and stores it in view state, so AddError, ClearErrors
		/// and BindProperties share one instance within a request; its contents are serialized with
		/// view state.
		/// </summary>
		private System.Collections.ArrayList Errors{
			get{
                if (this.ViewState[this.ID + "_arrErrors"] == null)
                    this.ViewState[this.ID + "_arrErrors"] = new System.Collections.ArrayList();
				return this.ViewState[this.ID + "_arrErrors"] as System.Collections.ArrayList;
			}
		}

		public string WarnCss {
			get{
				return this.m_strWarnCss;
			}
			set{
				this.m_strWarnCss = value;
			}
		}

		public string ErrorCss {
			get{
				return this.m_strErrorCss;
			}
			set{
				this.m_strErrorCss = value;
			}
		}

		public string Css {
			get{
				return this.m_strCss;
			}
			set{
				this.m_strCss = value;
			}
		}

		public int Index {
			get{
				return this.m_iIndex;
			}
			set{
				this.m_iIndex = value;
			}
		}

		public HeaderTemplateContainer Header {
			get{
				return this.m_header;
			}
			set{
				this.m_header = value;
			}
		}

		public AccordionItem.AccordionTemplateContainer Footer {
			get{
				return this.m_footer;
			}
			set{
				this.m_footer = value;
			}
		}	
		
		public AccordionItem.AccordionTemplateContainer Navigation {
			get{
				return this.m_navigation;
			}
			set{
				this.m_navigation = value;
			}
		}	
			
		/// <summary>
		/// TemplateInstance.Single exposes controls declared in the template as page fields;
		/// TemplateContainer types Container in binding expressions as AccordionTemplateContainer.
		/// </summary>
		[TemplateContainer( typeof( AccordionItem.AccordionTemplateContainer ) )]
		[PersistenceMode( System.Web.UI.PersistenceMode.InnerProperty )]
		[TemplateInstance( TemplateInstance.Single )]
		[System.ComponentModel.DesignerSerializationVisibility( System.ComponentModel.DesignerSerializationVisibility.Content )]
		public ITemplate ItemTemplate {
			get
			{
				return this.m_AccordionItemTemplate;
			}
			set
			{
				this.m_AccordionItemTemplate = value;	
			}
		}

		[TemplateContainer( typeof( AccordionItem.AccordionTemplateContainer ) )]
		[PersistenceMode( System.Web.UI.PersistenceMode.InnerProperty )]
		[TemplateInstance( TemplateInstance.Single )]
		[System.ComponentModel.DesignerSerializationVisibility( System.ComponentModel.DesignerSerializationVisibility.Content )]
		public ITemplate NavigationTemplate {
			get
			{
				return this.m_NavigationTemplate;
			}
			set
			{
				this.m_NavigationTemplate = value;	
			}
		}
		
		[TemplateContainer( typeof( AccordionItem.AccordionTemplateContainer ) )]
		[PersistenceMode( System.Web.UI.PersistenceMode.InnerProperty )]
		[TemplateInstance( TemplateInstance.Single )]
		[System.ComponentModel.DesignerSerializationVisibility( System.ComponentModel.DesignerSerializationVisibility.Content )]
		public ITemplate FooterTemplate {
			get
			{
				return this.m_FooterTemplate;
			}
			set
			{
				this.m_FooterTemplate = value;	
			}
		}

		/// <summary>
		/// The item template goes into a new container that is added to Controls before its ID is
		/// set to "Container". The navigation template is instantiated into the Navigation
		/// container, which must already be assigned, and is data bound at once.
		/// </summary>
		protected void CreateTemplates( bool dataBound )
		{	
			if ( this.ItemTemplate != null )
			{
				AccordionItem.AccordionTemplateContainer item = new AccordionItem.AccordionTemplateContainer( this );
				this.ItemTemplate.InstantiateIn( item );

				this.Controls.Add( item );
				item.ID = "Container";
			}

			if ( this.NavigationTemplate != null )
			{
				this.NavigationTemplate.InstantiateIn( this.Navigation );
				this.Controls.Add( this.Navigation );

				Navigation.DataBind();
			}
		}

        internal void BindProperties()
        {
            //find the errorcontrol in our controls so we can pass
            //the errors to it
            if (this.Header != null)
            {
                bool bHasErrors = false;
                bool bHasWarnings = false;
                // Each ErrorControl under the header receives every error: two error controls and
                // three errors give six AddError calls. The severity flags are set only inside
                // this loop, so with no ErrorControl under the header they stay false and only the
                // plain Css class can apply.
                foreach (ErrorControl item in m_FindControls<ErrorControl>(this.Header))
                {
                    foreach (ValidationError error in Errors)
                    {
                        if (!bHasErrors)
                            bHasErrors = (error.Severity == Severity.Error);

                        if (!bHasWarnings)
                            bHasWarnings = (error.Severity == Severity.Warn);

                        item.AddError(error);
                    }
                }

                // Precedence is errors, then warnings, then plain Css; a null class falls through.
                // With errors present and ErrorCss null, WarnCss is used only if a warning also
                // exists, otherwise Css.
                if (bHasErrors && ErrorCss != null)
                    this.Header.Attributes.Add("class", ErrorCss);
                else if (bHasWarnings && WarnCss != null)
                    this.Header.Attributes.Add("class", WarnCss);
                else if (Css != null)
                    this.Header.Attributes.Add("class", Css);
            }
        }

        protected override void CreateChildControls()
        {
			this.CreateTemplates( false );
        }

		/// <summary>
		/// Depth-first, pre-order walk that yields the starting control itself when it is a T, then
		/// its descendants; it runs lazily as the caller iterates.
		/// </summary>
		private IEnumerable<T> m_FindControls<T>( System.Web.UI.Control control ) where T : class
		{
			
			if ( control is T )
				yield return control as T;

			foreach( System.Web.UI.Control innerControl in control.Controls )
				foreach( T findControl in m_FindControls<T>( innerControl ) )
					yield return findControl;
		}
    }
}
