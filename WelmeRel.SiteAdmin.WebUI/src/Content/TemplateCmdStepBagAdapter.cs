using System;

using WelmeRel.Online.Command.Template;

namespace WelmeRel.SiteAdmin.WebUI.Content
{
	/// <summary>
	/// This class is a layer of abstraction between the GUI and the business class 
	/// TemplateCmdStepBag.
	/// </summary>
	public class TemplateCmdStepBagAdapter
	{
		private TemplateCmdStepBag stepBag;
		private int stepNumber;

		public TemplateCmdStepBagAdapter(TemplateCmdStepBag stepBag, int stepNumber)
		{
			this.stepBag = stepBag;
			this.stepNumber = stepNumber;
		}

		public int StepNumber
		{
			get { return stepNumber; }
		}
		
		public string Template
		{
			// Spaces become &nbsp; so the browser keeps the template's spacing.
			get { return stepBag.Template.Replace(" ", "&nbsp;"); }
		}

		public string TransportOne
		{
			// Assumes Transport holds at least one entry; an empty array throws here.
			get { return stepBag.Transport[0]; }
		}

		public string TransportTwo
		{
			get
			{
				// A single transport means no retry, shown as a fixed text.
				return (stepBag.Transport.Length > 1) ? stepBag.Transport[1] : "No second attempt";
			}
		}

		public string CommandName
		{
			get { return stepBag.CommandName; }
		}

		public int StepID
		{
			get { return stepBag.StepID; }
		}

		public string StepDescription
		{
			get { return stepBag.StepDescription; }
		}
	}
}
