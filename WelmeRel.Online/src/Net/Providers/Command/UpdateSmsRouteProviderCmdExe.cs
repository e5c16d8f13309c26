/*
 * Applies an update to an SMS route provider. ProcessSentence keeps the execution order, tag IDs,
 * phone numbers and MSISDN from the command's sentences, and GetProviderBag wraps the base bag
 * with them. UpdateProvider saves the change while unregistering the provider from, and
 * re-registering it with, the running service's provider manager.
 */
using System;

using Privitix.Nmea;
using Privitix.Message;
using Privitix.Reflection;
using Privitix.DAO;

using WelmeRel.Online.Net.Command;

namespace WelmeRel.Online.Net.Providers.Command
{
    /// <summary>
    /// Updates sms route provider parameters.
    /// </summary>        
    [Loadable(Installable = true, Description = "Updates sms route provider parameters.")]
    public class UpdateSmsRouteProviderCmdExe : UpdateProviderCmdExe
    {
        private int[] m_arrApplicationTagIDs = null;
        private string[] m_arrPhoneNumbers = null;
        /// <summary>
        /// Stays MSISDN.Empty when the sentence is missing or empty; only a non-empty value is
        /// parsed.
        /// </summary>
        private MSISDN m_MSISDN = MSISDN.Empty;

        private int m_iExecutionOrder;

        protected override void ProcessSentence(FRVAL val)
        {
            base.ProcessSentence(val);

            if (val.IsName("ExecutionOrder"))
            {
                m_iExecutionOrder = (int)FRVAL.ToValue(val.Value, typeof(int));
            }

            if (val.IsName("ApplicationTagIDs"))
            {                
                if (!String.IsNullOrEmpty(val.Value))
                {                    
                    // '4;7' gives [4, 7]: empty entries are dropped, and a non-integer throws
                    // FormatException. An empty value keeps the array null, which is what the
                    // builder sends when there are no tags.
                    m_arrApplicationTagIDs = Array.ConvertAll(val.Value.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries), item => int.Parse(item));
                }
            }

            if (val.IsName("PhoneNumbers"))
            {
                if (!String.IsNullOrEmpty(val.Value))
                {
                    // Numbers are kept as text, split the same way as the tag IDs.
                    m_arrPhoneNumbers = val.Value.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
                }
            }        

            if (val.IsName("MSISDN"))
            {
                if (!String.IsNullOrEmpty(val.Value))
                {
                    m_MSISDN = MSISDN.Parse(val.Value);
                }
            }
        }

        protected override ProviderBag GetProviderBag()
        {
            return new SmsRouteProviderBag(base.GetProviderBag(),
                                           m_iExecutionOrder,
                                           m_arrApplicationTagIDs,
                                           m_arrPhoneNumbers,
                                           m_MSISDN);            
        }


        protected override void UpdateProvider()
        {
            using (AutoTransaction atr = new AutoTransaction())
            {                
                NmeaServiceApplication nmeaService = NmeaServiceApplication.GetNmeaServiceApplicationSingleton();
                bool bRegister = false;
                // Only a saved provider, one with an ID above 0, is unregistered, and its
                // re-registration depends on that call returning true. A new provider is always
                // marked for registration once it is saved.
                if (this.ProviderID > 0)
                {
                    bRegister = nmeaService.ProviderManager.UnregisterProvider(this.ProviderID);
                }
                else
                {
                    bRegister = true; //Always register new providers.   
                }

                try
                {
                    base.UpdateProvider();
                }
                finally
                {
                    // The finally restores registration even if the base update throws. Commit
                    // below is then skipped, because the exception leaves the using block first.
                    if (bRegister && this.ProviderID > 0) //Check if we should try to register and if the provider is in db.
                    {
                        nmeaService.ProviderManager.RegisterProvider(this.ProviderID);
                    }
                }

                atr.Commit();
            }
        }        

        public override string Name
        {
            get { return "_UpdateSmsRouteProvider"; }
        }
    }
}
