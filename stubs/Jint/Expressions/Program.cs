// Stands in for the old Jint 0.9 API (Jint.Expressions.Program); hands the work to Jint 2.10.4.
extern alias JintReal;

namespace Jint.Expressions
{
	/// <summary>
	/// A parsed script, made by JintEngine.Compile. It holds no run state, so one instance can be
	/// run by several engines, also at the same time.
	/// </summary>
	public class Program
	{
		private readonly JintReal::Jint.Parser.Ast.Program m_program;

		internal Program(JintReal::Jint.Parser.Ast.Program program)
		{
			m_program = program;
		}

		internal JintReal::Jint.Parser.Ast.Program AstProgram
		{
			get { return m_program; }
		}
	}
}
