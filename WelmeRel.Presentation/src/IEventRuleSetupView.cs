using System;
using System.Collections;
using System.Collections.Generic;
using Privitix.MVP;
using Privitix.Reflection;
using WelmeRel.Online.Event;
using WelmeRel.Online.Notification;
using Privitix.Validation;
using Privitix.Directory;
using Privitix.Text;
namespace WelmeRel.Presentation
{
	/// <summary>
	/// View interface for managing event rules.
	/// </summary>
    public interface IEventRuleSetupView : IView
    {
		/// <summary>
		/// Gets the ID of the currently selected rule.
		/// </summary>
        int SelectedEventRuleID { get; }
		/// <summary>
		/// Translates the view according to the selected culture (culture settings).
		/// </summary>
        void Translate();
		/// <summary>
		/// Displays a list of event rules in the view.
		/// </summary>
		/// <param name="rules">The rules to display.</param>
		void ListEventRules(Dictionary<EventExpressionEvaluator, IEnumerable<ValidationError>> rules);
		/// <summary>
		/// Displays the rule tags in the view.
		/// </summary>
		/// <param name="tags">The user tags to display.</param>
		/// <param name="selected">The tags that should be selected.</param>
		void ListRuleTags(IEnumerable<UserTag> tags, List<int> selected);
		/// <summary>
		/// Displays the expressions in the view.
		/// </summary>
		/// <param name="expressions">The expressions to display.</param>
		void ListExpressions(IEnumerable<EventExpression> expressions);
		/// <summary>
		/// Displays the expression types available to the system in the view.
		/// </summary>
		/// <param name="expressionTypes">The expression types that are available.</param>
		void ListExpressionTypes(IEnumerable<KeyValuePair<EventExpression, LoadableType>> expressionTypes);
        /// <summary>
        /// Gets the list of displayed expressions in the view.
        /// </summary>
        IEnumerable<EventExpression> Expressions { get; }
        /// <summary>
        /// Adds the expression to the view.
        /// </summary>
        /// <param name="expression">The expression to add.</param>
        void AddExpression(EventExpression expression);
		/// <summary>
		/// Removes the expression from the view.
		/// </summary>
		/// <param name="expression">The expression to remove.</param>
        void RemoveExpression(EventExpression expression, string strCustomID);
		/// <summary>
		/// Adds the end condition expression to the view.
		/// </summary>
		/// <param name="expression">The expression to add.</param>
        void AddEndExpression(EventExpression expression);
		/// <summary>
		/// Removes the end condition expression from the view.
		/// </summary>
		/// <param name="expression">The expression to remove.</param>
        void RemoveEndExpression(EventExpression expression, string strCustomID);
		/// <summary>
		/// Displays a list of notifiers in the view.
		/// </summary>
		/// <param name="notifiers">The notifiers to display.</param>
		/// <param name="templateResolver">The template resolver to use for notification patterns.</param>
        void ListNotifiers(IEnumerable<Notifier> notifiers, ITemplateResolver templateResolver);
		/// <summary>
		/// Displays a list of notifier types available to the system.
		/// </summary>
		/// <param name="notifierTypes">The notifier types to display.</param>
        void ListNotifierTypes(IEnumerable<KeyValuePair<Notifier, LoadableType>> notifierTypes);
		/// <summary>
		/// Adds the notifier to the view.
		/// </summary>
		/// <param name="notifier">The notifier to add.</param>
		/// <param name="templateResolver">The template resolved to use for notification patterns.</param>
        void AddNotifier(Notifier notifier, ITemplateResolver templateResolver);
		/// <summary>
		/// Removes the notifier from the view.
		/// </summary>
		/// <param name="notifier">The notifier to remove.</param>
        void RemoveNotifier(Notifier notifier, string strCustomID);
        /// <summary>
        /// Gets the notifiers displayed in the view.
        /// </summary>
        IEnumerable<Notifier> Notifiers { get; }
		/// <summary>
		/// Displays the evaluator pre-condition in the view.
		/// </summary>
		/// <param name="preConditions">The pre-conditions to display.</param>
        void ListPreConditions(IEnumerable<EvaluatorPreCondition> preConditions);
        /// <summary>
        /// Gets the expression operator pre-condition displayed in the view.
        /// </summary>
        IEnumerable<EvaluatorPreCondition> PreConditions { get; }
		/// <summary>
		/// Displays the evaluator post-condition in the view.
		/// </summary>
		/// <param name="postConditions">The post-conditions to display.</param>
        void ListPostConditions(IEnumerable<EvaluatorPostCondition> postConditions);
        /// <summary>
        /// Gets the expression operator post-condition displayed in the view.
        /// </summary>
        IEnumerable<EvaluatorPostCondition> PostConditions { get; }
        /// <summary>
        /// Sets the mode of the setup.  The mode will determine what fields are
        /// visible and so on.
        /// </summary>
        /// <param name="strMode">The mode to set.</param>
        void SetMode(string strMode);
		/// <summary>
		/// Gets or sets the name of the event rule.
		/// </summary>
        string Name { get; set; }
		/// <summary>
		/// Gets or sets whether the event rule should only be evaluated while offline.
		/// </summary>
        bool OfflineOnly { get; set; }
		/// <summary>
		/// Gets or sets whether the event rule should stop evaluating other rules.
		/// </summary>
        bool FinishOnPreCondition { get; set; }
		/// <summary>
		/// Gets or sets whether the event rule should consider all event expressions when evaluating (<c>true</c>), or just one event expression (<c>false</c>).
		/// </summary>
        bool ExpressionOperatorMatchAll { get; set; }
		/// <summary>
		/// Gets or sets whether the event rule should require all end condition event expressions (<c>true</c>) to be finished in order to close event, or just one of the end condition event expressions (<c>false</c>).
		/// </summary>
        bool EndExpressionOperatorMatchAll { get; set; }
		/// <summary>
		/// Gets or sets the description of the event rule.
		/// </summary>
        string Description { get; set; }
        /// <summary>
        /// Gets the event rule tags.
        /// </summary>
        IEnumerable<int> Tags { get; }
		/// <summary>
		/// Displays a dialogue asking if the user wants to save the rule if the errors are found.
		/// </summary>
		/// <param name="errors">The validation errors to display.</param>
        void ShowSaveWithErrorsDialogue(List<ValidationError> errors);
		/// <summary>
		/// Displays a dialogue asking if the user wants to save the rule if the warnings are found.
		/// </summary>
		/// <param name="warnings">The validation warnings to display.</param>
        void ShowSaveWithWarningsDialogue(List<ValidationError> warnings);
		/// <summary>
		/// Displays an exception dialogue.
		/// </summary>
		/// <param name="ex">The exception to display.</param>
        void ShowException(Exception ex);
		/// <summary>
		/// Checks whether the currently displayed rule is perceived as valid, in which case an empty list is returned, or not, in which case a list of validation errors is returned.
		/// </summary>
		/// <returns>An empty list if the rule is perceived as valid, or a list of validation errors if not.</returns>
        List<ValidationError> CheckValid();
		/// <summary>
		/// Notes that a new selection has been made in the event rule selection.
		/// </summary>
        event EventRuleEventHandler OnRuleSelected;
		/// <summary>
		/// Notes that the setup step has changed.
		/// </summary>
        event StepChangedEventHandler OnStepChange;
		/// <summary>
		/// Notes that a validation of the current step has been performed.
		/// </summary>
        event ValidationEventHandler OnValidateStep;
		/// <summary>
		/// Notes that a new event rule has been requested.
		/// </summary>
        event EventHandler OnNewRule;
		/// <summary>
		/// Notes that an event expression is being removed.
		/// </summary>
        event RemoveExpressionHandler OnRemoveExpression;
		/// <summary>
		/// Notes that an event expression is being added.
		/// </summary>
        event AddExpressionHandler OnAddExpression;
		/// <summary>
		/// Notes that an end condition event expression is being removed.
		/// </summary>
        event RemoveExpressionHandler OnRemoveEndExpression;
		/// <summary>
		/// Notes that an end condition event expression is being added.
		/// </summary>
        event AddExpressionHandler OnAddEndExpression;
        /// <summary>
        /// Notes that the expression is being edited and set as being dirty.
        /// </summary>
        event EventHandler OnExpressionDirty;
		/// <summary>
		/// Notes that a notifier is being added.
		/// </summary>
        event AddNotifierHandler OnAddNotifier;
		/// <summary>
		/// Notes that a notifier is being removed.
		/// </summary>
        event RemoveNotifierHandler OnRemoveNotifier;
		/// <summary>
		/// Notes that the event rule is to be stored.
		/// </summary>
        event EventRuleSaveEventHandler OnSaveRule;
		/// <summary>
		/// Notes that the user has cancelled the editing of the event rule with the provided ID.
		/// </summary>
        event EventRuleEventHandler OnCancelRule;
		/// <summary>
		/// Notes that the user requests the deletion of the event rule with the provided ID.
		/// </summary>
		event EventRuleEventHandler OnDeleteRule;
    }
}
