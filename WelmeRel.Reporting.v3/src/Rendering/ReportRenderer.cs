using System;
using System.IO;
using NLog;
using Privitix;
using Privitix.ObjectEvent;
using Privitix.Reflection;
using WelmeRel.Reporting.v3.DAO;

namespace WelmeRel.Reporting.v3.Rendering
{
	/// <summary>
	/// Base of the output formats of reports. Each renderer type has one row in reportv3_renderer
	/// (written when the type is installed); reports refer to it by that row's ID.
	/// </summary>
	[BaseType(Description = "Report renderer")]
	public abstract class ReportRenderer : TypeInstance, IReportRenderer, IBORepresentation, IPublisher
	{
		private static Logger m_nlog = LogManager.GetCurrentClassLogger();

		protected ReportRenderer()
		{
			SetDaoObject(ReportingDAOFactory.GetDAOFactory().GetReportRendererDAO());
		}

		/// <summary>
		/// Display name of the format (e.g. "PDF").
		/// </summary>
		public abstract string Name { get; }

		public abstract string ShortName { get; }

		public abstract OutputInfo OutputInfo { get; }

		/// <summary>
		/// True when rendering gives a file (sent as attachment or download).
		/// </summary>
		public abstract bool HasResult { get; }

		/// <summary>
		/// True when the result can be shown inside a page or mail body (HTML).
		/// </summary>
		public virtual bool HasContent
		{
			get { return false; }
		}

		public override string Description
		{
			get { return Name; }
		}

		public Type RepresentingBOType
		{
			get { return GetType(); }
		}

		/// <summary>
		/// Generates the report and writes it in this format to the stream.
		/// </summary>
		public void Render(ReportGenerationContext ctx, Stream outStream, Report report)
		{
			if (ctx == null) throw new ArgumentNullException("ctx", "ctx is null.");
			if (outStream == null) throw new ArgumentNullException("outStream", "outStream is null.");
			if (report == null) throw new ArgumentNullException("report", "report is null.");

			DateTime dtStart = DateTime.UtcNow;
			DoRender(ctx, outStream, report);
			m_nlog.Debug("Report {0} rendered as {1} in {2} ms", report.ID, ShortName, (DateTime.UtcNow - dtStart).TotalMilliseconds);
		}

		protected abstract void DoRender(ReportGenerationContext ctx, Stream outStream, Report report);

		/// <summary>
		/// Signals "Remove" (the roles granting the renderer subscribe to it) before the row goes.
		/// </summary>
		public override void Remove()
		{
			ObjectEventManager oem = new ObjectEventManager();
			oem.Signal(this, OBJECT_EVENT_OPERATION_REMOVE, ID);
			oem.UnsubscribeAll(this);
			base.Remove();
		}

		/// <summary>
		/// Writes the renderer's row for its loadable type, once.
		/// </summary>
		public override void Install(LoadableType loadableType)
		{
			ReportRendererDAOSQL dao = (ReportRendererDAOSQL)DaoBaseObject;
			foreach (ReportRenderer existing in new ReportRendererReader().GetAll())
			{
				if (existing.GetType() == GetType())
					return;
			}
			dao.Name = Name;
			dao.TypeID = loadableType.ID;
			dao.Update();
		}

		public override string ToString()
		{
			return string.Format("{0}[{1}]", GetType().Name, ID);
		}
	}
}
