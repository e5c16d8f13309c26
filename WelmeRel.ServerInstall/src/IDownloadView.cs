/*
 * Declares what a download progress view must do: report start, progress, errors and completion,
 * and raise cancellation.
 */
using System;

namespace WelmeRel.ServerInstall
{
	public interface IDownloadView
	{
		event EventHandler OnCancel;
		void UpdateStatus(int iPercentage, long totalBytes, long receivedBytes);
		void Start(string fileName);
		void Done(bool success);
		void Error(string error);
	}
}
