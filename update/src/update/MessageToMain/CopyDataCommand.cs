namespace update.MessageToMain
{
  /// <summary>
  /// Commands sent to the main program's window with WM_COPYDATA.
  /// </summary>
  internal enum CopyDataCommand : uint
  {
    CmdSaveUserProxy = 1,
    CmdShowCloseWnd = 2
  }
}
