/*
 * Declares the callback signature taking a command string and its RemoteTestParameters.
 */
namespace VALVAVEL.Core.Diagnostics.RemoteTestingV4
{
    public delegate void RemoteTestCallbackMethod(string command, RemoteTestParameters parameters);
}
