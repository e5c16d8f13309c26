using Privitix.Web.UI;
using WelmeRel.Online.Event;

namespace WelmeRel.WebControls.EvaluatorConditions
{
  /// <summary>
  /// This interface is used by the ConditionEditDetails control when loading and saving evaluator post conditions.
  /// All evaluator post condition controls have to implement this interface.
  /// </summary>
  public interface IEvaluatorPostConditionControl : IUserControl
  {
    /// <summary>
    /// Redeclared so the editor can assign and read the control ID through this interface.
    /// </summary>
    string ID { get; set; }
    
    /// <summary>
    ///  Converts the evaluator post condition control to an EvaluatorPostCondition. This method is called when a control needs to be saved.
    /// </summary>
    /// <returns></returns>
    EvaluatorPostCondition ToEvaluatorPostCondition(int iEvaluatorConditionID);

    /// <summary>
    /// This method is called when a control needs to be loaded, and its state is saved in an EvaluatorPostCondition.
    /// </summary>
    /// <param name="evaluatorPostCondition"></param>   
    void FromEvaluatorPostCondition(EvaluatorPostCondition evaluatorPostCondition);
  }
}
