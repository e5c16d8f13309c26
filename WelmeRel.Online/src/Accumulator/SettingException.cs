/*
 * An Exception subclass that carries only a message string.
 */
using System;

namespace WelmeRel.Online.Accumulator
{
    public class SettingException : Exception
    {
        public SettingException(string strMessage)
            : base(strMessage)
        {    
        }
    }
}
