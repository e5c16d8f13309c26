/*
 * Checks that the session holds the "_EditEventRule" privilege for the application, then reads
 * that application's event rules. Each rule is reloaded through a writer so that the Validator can
 * check it and report localized errors. Its ID, name, description, live-run flag and errors are
 * packed into bags, which are wrapped for serialization under "result".
 */
using System.Collections.Generic;
using Privitix.Web.Services;
using Privitix.Serialization;
using WelmeRel.Online.Event;
using WelmeRel.Admin.Service.ViewBags;
using Privitix.Validation;

namespace WelmeRel.Admin.Service
{
	/// <summary>
	/// Service class exposing event rule functionality publically
	/// </summary>
	public abstract class EventRuleFacade : ServiceFacadeBase
	{
		/// <summary>
		/// Retrieves a serialized list of EventRules
		/// </summary>
		/// <param name="iApplicationID">The application id containing the rules</param>
		public SerializationWrapper GetRules(int iApplicationID)
		{
			Privitix.Directory.Session ses = GetSession(iApplicationID);

			ses.AssertApplicationPrivileges(new string[] { "_EditEventRule" });
			
			EventExpressionEvaluatorReader reader = new EventExpressionEvaluatorReader();
			IEnumerable<EventExpressionEvaluator> rules = reader.GetByApplication(iApplicationID);

			List<EventRuleBag> rulesBag = new List<EventRuleBag>();

			Validator validator = new Validator();

			foreach (EventExpressionEvaluator rule in rules)
			{
				EventExpressionEvaluatorWriter writer = new EventExpressionEvaluatorWriter();
				// The rule is loaded again by ID into a writer because the validator checks the
				// writer, not the reader's object.
				writer.LoadByID(rule.ID);
				
				IEnumerable<ValidationError> ieValidationErrors = validator.Validate(writer);
				List<string> lstErrors = new List<string>();
				// Each error is turned into text in the session's language, using the
				// "VehicleTracker" section.
				foreach (ValidationError v in ieValidationErrors) lstErrors.Add(v.ToString(ses.Locale.Lang, "VehicleTracker"));
				
				rulesBag.Add(new EventRuleBag(rule.ID,
											  rule.Name, 
											  rule.Description, 
											  rule.ShouldRunLive(-1), 
											  lstErrors));
			}
			
			return new SerializationWrapper(rulesBag, "result");
		}
	}
}
