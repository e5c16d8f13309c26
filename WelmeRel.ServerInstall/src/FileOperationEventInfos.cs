/*
 * Declares the file-operation event handler signature and a two-value OK/Error status.
 */
namespace WelmeRel.ServerInstall
{
	public delegate void FileOperationEventHandler(object sender, FileOperationEventArgs e);

	public enum FileOperationStatus
	{
		OK = 0,
		Error = 1
	}
}
