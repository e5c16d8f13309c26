/*
 * Base for objects exposed to web service scripts, binding each to a positive application ID and a
 * non-null IGlobal that derived classes pass on to the wrappers they create. Helpers convert
 * serialization wrappers and data bags into exposable objects, mapping empty input to null.
 */
using System;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Directory.Net;
using Jint.Native;

namespace WelmeRel.Online.Scripting.WebServiceScript
{
    public abstract class WebServiceScriptExposable : Exposable
    {
        protected readonly int ApplicationID;
        protected readonly IGlobal Global;

        public WebServiceScriptExposable(int iApplicationID, IGlobal global)
        {
            if (iApplicationID <= 0)
                throw new ArgumentException("iApplicationID");

            if (global == null)
                throw new ArgumentNullException("global");

            ApplicationID = iApplicationID;
            Global = global;
        }

        protected T Unwrap<T>(Privitix.Serialization.SerializationWrapper sw)
        {
            if (sw == null)
                throw new ArgumentNullException("sw");

            // The cast goes through object, so a payload that is not a T throws
            // InvalidCastException here.
            T result = (T)(object)sw.ObjSerialize;
            return result;
        }

        protected GateUserExposable ToGateUserExposable(GateUserBag gub)
        {
            // A bag equal to its default value stands for no user, so scripts see null instead of
            // an empty wrapper.
            if (default(GateUserBag).Equals(gub))
                return null;

            return new GateUserExposable(gub, Global);
        }

        protected GateUserExposable ToGateUserExposable(UserDataBag udb)
        {
            if (udb == null) { return null; }

            return new GateUserExposable(udb, Global);
        }

        protected DeviceExposable ToDeviceExposable(DeviceBag bag)
        {
            if (default(DeviceBag).Equals(bag))
                return null;

            return new DeviceExposable(bag.ID, bag.IMEI, bag.MSISDN, Global);
        }

        [HiddenFromEditor]
        public override string toJSON()
        {
            return base.toJSON();
        }
    }
}
