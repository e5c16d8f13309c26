/*
 * Carries framework checks across the command channel. The builder encodes the operation name and
 * target version as named values. The executor reads them back, runs FrameworkValidator in its own
 * process and replies with the boolean as text, which ParseResult turns back into a bool. Op.Clr
 * maps to ValidateServiceClrFor and Op.Registry to ValidateRegistryFor.
 */
using System;
using Privitix.Nmea;
using WelmeRel.Online.License;
using WelmeRel.Online.Command;

namespace WelmeRel.Deploy.TargetFramework
{
    internal class FrameworkValidatorCmdBuilder : FRCMD
    {
        public FrameworkValidatorCmdBuilder(Op op, Version target)
            : base(null, "_FrameworkValidator", 0)
        {
            // The "G" format writes the enum name, such as Clr, which Enum.Parse in the executor
            // reads back ignoring case.
            AddSentence(new FRVAL("Op", op.ToString("G")));
            AddSentence(new FRVAL("TargetFramework", target.ToString()));
        }

        public static bool ParseResult(Privitix.Nmea.Command.GenericCmd cmd)
        {
            if (cmd.ParameterCount == 0) throw new InvalidOperationException("Missing parameter in result");
            // Boolean.Parse accepts True or False text in any case and throws on anything else.
            // The executor writes the result with the invariant culture to match.
            return Boolean.Parse(cmd.GetParameter(0));
        }

        public enum Op
        {
            Clr,
            Registry
        }
    }

    [Privitix.Reflection.Loadable(Installable = true, Description = "Checks the currently used framework version")]
    internal class FrameworkValidatorCmdExe : SystemCmd
    {
        private Version m_version;
        /// <summary>
        /// Nullable so Commit can tell a missing Op sentence from a parsed one.
        /// </summary>
        private FrameworkValidatorCmdBuilder.Op? m_op;

        public override void Begin()
        { }

        public override void Rollback()
        { }

        protected override void DoProcessSentence(Sentence sentence)
        {
            if (FRVAL.IsFRVAL(sentence))
            {
                FRVAL val = new FRVAL(sentence);
                if (val.IsName("TargetFramework"))
                {
                    m_version = new Version(val.Value);
                }
                else if (val.IsName("Op"))
                {
                    m_op = (FrameworkValidatorCmdBuilder.Op)Enum.Parse(typeof(FrameworkValidatorCmdBuilder.Op), val.Value, true);
                }
            }
        }

        public override void Commit()
        {
            // Both sentences are required, whatever order they arrived in.
            if (m_version == null) throw new InvalidOperationException("Version is not specified.");
            if (m_op == null) throw new InvalidOperationException("Operation is not specified.");

            bool bResult = false;

            if (m_op.Value == FrameworkValidatorCmdBuilder.Op.Clr)
            {
                // In the receiving process, the validator checks locally when IsService is true.
                bResult = new FrameworkValidator().ValidateServiceClrFor(m_version);
            }
            else if (m_op.Value == FrameworkValidatorCmdBuilder.Op.Registry)
            {
                bResult = new FrameworkValidator().ValidateRegistryFor(m_version);
            }
            else
            {
                throw new InvalidOperationException(m_op.Value.ToString());
            }

            // The reply carries one parameter, the result as True or False, which ParseResult
            // reads at index 0.
            FRRET cmd = new FRRET(null, FRCMD.Command, new String[] { bResult.ToString(System.Globalization.CultureInfo.InvariantCulture) });
            NmeaConnection.WelmeRelToProtocol(cmd.ToSentence());
        }

        public override string Name
        {
            get { return "_FrameworkValidator"; }
        }

        public override string Namespace
        {
            get { return "WelmeRel"; }
        }
    }
}
