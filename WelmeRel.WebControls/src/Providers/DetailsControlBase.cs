using System.Collections.Generic;
using Privitix.Validation;
using WelmeRel.Online.Net.Providers;

namespace WelmeRel.WebControls.Providers
{
    /// <summary>
    /// Base class for all the provider details controls. The details controls are used to display 
    /// and collect the meta data required to configure send sms out and receive sms.
    /// </summary>
    public abstract class DetailsControlBase : 
        Privitix.Web.UI.UserControlBase,
        IProviderFormControl<SmsRouteProviderBag>,        
        IValidatable
    {
        #region Members

        /// <summary>
        /// Static, so one logger is shared by every instance on every request.
        /// GetCurrentClassLogger names it after this declaring class, not the derived details
        /// control, so log entries from all SMS details controls appear under this base class name.
        /// </summary>
        protected static NLog.Logger nLogger = NLog.LogManager.GetCurrentClassLogger();

        #endregion

        #region IProviderFormControl<SmsRouteProviderBag> Members

        /// <summary>
        /// Should initialize form controls with the supplied provider object.
        /// </summary>
        /// <param name="provider"></param>
        public abstract void FromProvider(SmsRouteProviderBag provider);

        /// <summary>
        /// Returns a provider object with data collected from the form controls.
        /// </summary>
        /// <returns></returns>
        public abstract SmsRouteProviderBag ToProvider();

        /// <summary>
        /// Resets all form controls to their initial state.
        /// </summary>
        public abstract void ResetForm();

        #endregion

        #region IValidatable Members

        /// <summary>
        /// Validates the form.
        /// </summary>
        /// <returns></returns>
        public abstract IEnumerable<ValidationError> Validate();

        #endregion

        /// <summary>
        /// Initializes the form controls with default values.
        /// </summary>
        /// <param name="iTypeID"></param>
        /// <param name="strTypeName"></param>
        /// <remarks>Overwrite this method in case additional data need to be inserted in the URL template.</remarks>
        public virtual void InitControls(int iTypeID, string strTypeName)
        {
            // Overwrite this method in case additional data needs to be inserted.
        }       
    }

    /// <summary>
    /// Base class for all the provider details controls. The details controls are used to display 
    /// and collect the meta data required to configure send sms out and receive sms.
    /// </summary>
    public abstract class EmailDetailsControlBase :
        Privitix.Web.UI.UserControlBase,
        IProviderFormControl<EmailRouteProviderBag>,
        IValidatable
    {
        #region Members

        /// <summary>
        /// Same pattern as the SMS base: a static logger shared across instances and requests,
        /// named after this email base class rather than the concrete control. Subclasses use this
        /// inherited field, so their entries appear under this name.
        /// </summary>
        protected static NLog.Logger nLogger = NLog.LogManager.GetCurrentClassLogger();

        #endregion

        #region IProviderFormControl<EmailRouteProviderBag> Members

        /// <summary>
        /// Should initialize form controls with the supplied provider object.
        /// </summary>
        /// <param name="provider"></param>
        public abstract void FromProvider(EmailRouteProviderBag provider);

        /// <summary>
        /// Returns a provider object with data collected from the form controls.
        /// </summary>
        /// <returns></returns>
        public abstract EmailRouteProviderBag ToProvider();

        /// <summary>
        /// Resets all form controls to their initial state.
        /// </summary>
        public abstract void ResetForm();

        #endregion

        #region IValidatable Members

        /// <summary>
        /// Validates the form.
        /// </summary>
        /// <returns></returns>
        public abstract IEnumerable<ValidationError> Validate();

        #endregion

        /// <summary>
        /// Initializes the form controls with default values.
        /// </summary>
        /// <param name="iTypeID"></param>
        /// <param name="strTypeName"></param>
        /// <remarks>Overwrite this method in case additional data need to be inserted in the URL template.</remarks>
        public virtual void InitControls(int iTypeID, string strTypeName)
        {
            // Overwrite this method in case additional data needs to be inserted.
        }
    }
}
