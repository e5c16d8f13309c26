/*
 * Does the same as the click-script extender but for event scripts. It exposes poi through Expose,
 * using the extender's ApplicationID and a category list cached per application.
 */
using System.Collections.Generic;
using Privitix.Reflection;
using WelmeRel.Online.Scripting;

namespace WelmeRel.PointsOfInterest.Scripting
{
	[Loadable(Installable = false, Description = "Extends EventScriptEvaluator with POI-related objects.")]
	public class POIEventScriptEvaluatorExtender : EventScriptEvaluator.Extender
	{
		Dictionary<int, List<LocationCategoryBag>> m_dicCategoriesByApp = new Dictionary<int, List<LocationCategoryBag>>();
		
        public POIEventScriptEvaluatorExtender() : base(null){}

		public POIEventScriptEvaluatorExtender(EventScriptEvaluator evaluator) : base(evaluator){}

		public override void Create(ScriptEvaluator evaluator)
		{
			// If the evaluator is not an EventScriptEvaluator, the as cast hands null to the base
			// constructor.
			new POIEventScriptEvaluatorExtender(evaluator as EventScriptEvaluator);
		}


		protected override void DoExtendEvaluator()
		{
			Expose("poi", delegate()
				          {
				              	return new POICacheExposable(Engine.Global, ApplicationID, m_getCachedCategories()); 
			              } );
		}
		
		private List<LocationCategoryBag> m_getCachedCategories()
		{
			List<LocationCategoryBag> listCategories;
			// The first request for an application loads its categories; later requests for that
			// ID get the same list instance.
			if (!m_dicCategoriesByApp.TryGetValue(ApplicationID, out listCategories))
			{
				LocationCategoryReader categoryReader = new LocationCategoryReader();
				listCategories = new List<LocationCategoryBag>(categoryReader.GetCategoriesByApplication(ApplicationID));
				m_dicCategoriesByApp[ApplicationID] = listCategories;
			}
			return listCategories;
		}
	}
}
