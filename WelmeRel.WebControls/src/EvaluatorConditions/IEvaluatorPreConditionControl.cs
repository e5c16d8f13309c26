using Privitix.Web.UI;
using WelmeRel.Online.Event;

namespace WelmeRel.WebControls.EvaluatorConditions
{
  /// <summary>
  /// This interface is used by the ConditionEditDetails control when loading and saving evaluator pre conditions.
  /// All evaluator pre condition controls have to implement this interface.
  /// </summary>
  public interface IEvaluatorPreConditionControl : IUserControl
  {
    /// <summary>
    /// Redeclared so the editor can assign and read the control ID through this interface.
    /// </summary>
    string ID { get; set; }
    
    /// <summary>
    ///  Converts the evaluator pre condition control to an EvaluatorPreCondition. This method is called when a control needs to be saved.
    /// </summary>
    /// <returns></returns>
    EvaluatorPreCondition ToEvaluatorPreCondition(int iEvaluatorConditionID);

    /// <summary>
    /// This method is called when a control needs to be loaded, and its state is saved in an EvaluatorPreCondition.
    /// </summary>
    /// <param name="evaluatorPreCondition"></param>   
    void FromEvaluatorPreCondition(EvaluatorPreCondition evaluatorPreCondition);
  }
}
