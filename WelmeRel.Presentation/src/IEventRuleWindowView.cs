/*
 * Defines the contract for a window that edits one event rule, along with the delegate types its
 * events use. The window shows lists of expressions, end expressions, notifiers, pre- and
 * post-conditions, tags and roles, and exposes the rule's settings as properties. The window
 * raises events for selection, step changes, adding or removing items, saving, cancelling and
 * deleting, and most of them carry the rule ID. Handlers can send results back to the window
 * through a ref ID, an out cancel flag or returned validation errors.
 */
using System;
using System.Collections.Generic;

using WelmeRel.Online;
using WelmeRel.Online.Notification;
using WelmeRel.Online.Event;

using Privitix.MVP;
using Privitix.Reflection;
using Privitix.Validation;
using Privitix.Directory;
using Privitix.Directory.Security;
using Privitix.Text;

namespace WelmeRel.Presentation
{
    public delegate void EventRuleEventHandler(int iEventRuleID);
    /// <summary>
    /// The ID is passed by ref, so a value that a handler assigns is visible to the raising window
    /// after the call returns.
    /// </summary>
    public delegate void EventRuleSaveEventHandler(ref int iEventRuleID, bool bIgnoreWarnings);

    public delegate void AddExpressionHandler(int iEventRuleID, int iExpressionTypeID);
    /// <summary>
    /// Along with the expression, a string ID is passed, matching the parameters of the window's
    /// own RemoveExpression method.
    /// </summary>
    public delegate void RemoveExpressionHandler(int iEventRuleID, EventExpression expression, string strCustomID);

    /// <summary>
    /// Each handler must assign bCancel. If several handlers are subscribed, the caller sees only
    /// the value set by the last one invoked.
    /// </summary>
    public delegate void StepChangedEventHandler(int iIndex, out bool bCancel);
    /// <summary>
    /// As with any multicast delegate that returns a value, invoking it with several subscribers
    /// yields only the last handler's error sequence.
    /// </summary>
    public delegate IEnumerable<ValidationError> ValidationEventHandler(int iIndex);

    public delegate void AddNotifierHandler(int iEventRuleID, int iNotifierTypeID);
    public delegate void RemoveNotifierHandler(int iEventRuleID, Notifier notifier, string strCustomID);

    public interface IRefreshableControl
    {
        void RefreshControl();
    }

    public interface IEventRuleWindowView: IView    
    {
        void CloseWindow(bool refreshParentWindow);
        void DisableButtons();
        void Translate();

        List<IRefreshableControl> GetRefreshableControls();

        void ListRuleTags(IEnumerable<UserTag> tags, List<int> selected);
        void ListRuleRoles(IEnumerable<RoleTag> roles, List<int> selected);

        void ListExpressions(IEnumerable<EventExpression> expressions);
        /// <summary>
        /// These are sequences of pairs rather than a dictionary, so the same expression key may
        /// appear more than once.
        /// </summary>
        void ListExpressionTypes(IEnumerable<KeyValuePair<EventExpression, LoadableType>> expressionTypes);
        IEnumerable<EventExpression> Expressions { get; }
        void AddExpression(EventExpression expression);
        void RemoveExpression(EventExpression expression, string strCustomID);

        void AddEndExpression(EventExpression expression);
        void RemoveEndExpression(EventExpression expression, string strCustomID);

        void ListNotifiers(IEnumerable<Notifier> notifiers, ITemplateResolver templateResolver);
        void ListNotifierTypes(IEnumerable<KeyValuePair<Notifier, LoadableType>> notifierTypes);
        void AddNotifier(Notifier notifier, ITemplateResolver templateResolver);
        void RemoveNotifier(Notifier notifier, string strCustomID);
        IEnumerable<Notifier> Notifiers { get; }

        void ListPreConditions(IEnumerable<EvaluatorPreCondition> preConditions);
        IEnumerable<EvaluatorPreCondition> PreConditions { get; }

        void ListPostConditions(IEnumerable<EvaluatorPostCondition> postConditions);
        IEnumerable<EvaluatorPostCondition> PostConditions { get; }

        void SetMode(string strMode);

        string Name { get; set; }
        bool SupportUI { get; set; }
        bool Disabled { get; set; }
        bool AutoClose { get; set; }

        string PresenterValues { get; set; }

        bool FinishOnPreCondition { get; set; }

        UserMatchMethod UserMatchMethod { get; set; }

        bool ExpressionOperatorMatchAll { get; set; }
        bool EndExpressionOperatorMatchAll { get; set; }

        string Description { get; set; }

        /// <summary>
        /// This property is write-only, so the window sets the delete state but no caller can read
        /// it back.
        /// </summary>
        bool CanDelete { set;}

        /// <summary>
        /// Tags and Roles give back only int IDs, while ListRuleTags and ListRuleRoles take full
        /// objects plus the IDs to mark as selected.
        /// </summary>
        IEnumerable<int> Tags { get; }
        IEnumerable<int> Roles { get; }

        void ShowSaveWithErrorsDialogue(List<ValidationError> errors);

        void ShowSaveWithWarningsDialogue(List<ValidationError> warnings);

        void ShowException(Exception ex);

        /// <summary>
        /// The result is a list of the same ValidationError type taken by the two save dialogue
        /// methods above.
        /// </summary>
        List<ValidationError> CheckValid();

        event EventRuleEventHandler OnRuleSelected;

        event StepChangedEventHandler OnStepChange;
        event ValidationEventHandler OnValidateStep;

        event EventHandler OnNewRule;

        event RemoveExpressionHandler OnRemoveExpression;

        event AddExpressionHandler OnAddExpression;

        event RemoveExpressionHandler OnRemoveEndExpression;

        event AddExpressionHandler OnAddEndExpression;

        event EventHandler OnExpressionDirty;

        event AddNotifierHandler OnAddNotifier;
        event RemoveNotifierHandler OnRemoveNotifier;

        event EventRuleSaveEventHandler OnSaveRule;
        event EventRuleEventHandler OnCancelRule;
        event EventRuleEventHandler OnDeleteRule;
        event EventHandler OnRefreshRule;

    }
}
