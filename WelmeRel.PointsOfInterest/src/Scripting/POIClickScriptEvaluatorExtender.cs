/*
 * Adds the poi object to notifier and timer click scripts. Each request builds a POICacheExposable
 * from the script's application ID and a category list that this extender caches per application.
 */
using System.Collections.Generic;

using Privitix.Reflection;

using WelmeRel.Online.Scripting;

namespace WelmeRel.PointsOfInterest.Scripting
{
	[Loadable(Installable = false, Description = "Extends ClickScriptEvaluator with POI-related objects.")]
	public class POIClickScriptEvaluatorExtender : ClickScriptEvaluator.Extender
	{
		Dictionary<int, List<LocationCategoryBag>> m_dicCategoriesByApp = new Dictionary<int, List<LocationCategoryBag>>();


		/// <summary>
		/// The parameterless constructor passes no evaluator; Create builds a separate extender
		/// bound to the given ClickScriptEvaluator.
		/// </summary>
		public POIClickScriptEvaluatorExtender() : base(null){}

		public POIClickScriptEvaluatorExtender(ClickScriptEvaluator evaluator) : base(evaluator){}

		public override void Create(ScriptEvaluator evaluator)
		{
			new POIClickScriptEvaluatorExtender(evaluator as ClickScriptEvaluator);
		}


		protected override void DoExtendEvaluator()
		{
			Evaluator.ExposeToTypes("poi", delegate()
				                              	{
				                                   return new POICacheExposable(Engine.Global, ClickScript.ApplicationID, m_getCachedCategories()); 
			                                    }, typeof(NotifierClickScript), typeof(TimerClickScript));
		}
		
		private List<LocationCategoryBag> m_getCachedCategories()
		{
			List<LocationCategoryBag> listCategories;
			// Categories are read from the reader once per application ID, then reused from the
			// dictionary for later scripts handled by this extender.
			if (!m_dicCategoriesByApp.TryGetValue(ClickScript.ApplicationID, out listCategories))
			{
				LocationCategoryReader categoryReader = new LocationCategoryReader();
				listCategories = new List<LocationCategoryBag>(categoryReader.GetCategoriesByApplication(ClickScript.ApplicationID));
				m_dicCategoriesByApp[ClickScript.ApplicationID] = listCategories;
			}
			return listCategories;
		}
	}
}
