using System.Collections.Generic;

using Privitix.Web.UI;
using Privitix.Validation;
using WelmeRel.Online.Net;

namespace WelmeRel.WebControls.Providers
{
  /// <summary>
  /// This interface is used by the Provider control and the ProviderControlList control.
  /// All provider controls have to implement this interface.
  /// </summary>
  public interface IProviderFormControl<T> where T : ProviderBag
	{
    /// <summary>
    /// Unlike the other contracts, this one does not extend IUserControl, so hosts need their own
    /// cast to reach control members.
    /// </summary>
    string ID { get; set; }

    /// <summary>
    /// This method is called to reset the form of the control.
    /// </summary>
    void ResetForm();

    /// <summary>
    /// This method is called to let the control to initialize itself.
    /// </summary>
    /// <param name="iTypeID">This is the id of a provider type which the control should initialize it self with.</param>
    /// <param name="strTypeName">This is the name of a provider type that the control should initialize it self with.</param>
    void InitControls(int iTypeID, string strTypeName);

    /// <summary>
    /// This method is called when the validation should be performed.
    /// </summary>
    /// <returns>All validation errors that occurred in the control.</returns>
    [CustomValidation("PROVIDER_SAVE")]
    IEnumerable<ValidationError> Validate();

    /// <summary>
    /// This method is called when a control needs to be loaded, and its state is saved in a Provider.
    /// </summary>
    /// <param name="provider"></param>
    void FromProvider(T provider);

    /// <summary>
		/// Converts the provider control to a provider. This method is called when a control needs to be saved.
		/// </summary>
		/// <returns></returns>
		T ToProvider();
	}
}
