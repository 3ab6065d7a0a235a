/* Stand-in for Windows' shell32.dll, built as libshell32.so beside the installer, where Mono looks for it.
   The installer calls one function of it, SHChangeNotify, to tell the Windows shell that file associations
   changed; there is no such shell here, so it does nothing. */
void SHChangeNotify(int wEventId, int uFlags, void *dwItem1, void *dwItem2)
{
}
