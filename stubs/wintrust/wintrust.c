/*
 * Stand-in for WinTrust (wintrust.dll), which does not exist here.
 * The signature check stays in force: this stand-in verifies nothing and refuses every file
 * with TRUST_E_NOSIGNATURE (0x800B0100).
 */
int WinVerifyTrust(void *window, void *actionId, void *data)
{
    return (int)0x800B0100u;
}
