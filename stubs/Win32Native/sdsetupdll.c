/*
 * Stand-in for the licence library sdsetupdll.dll that setup.exe's SetupKey calls (setup.cs).
 * It always refuses: no key is ever registered here, and every key given to it is invalid.
 */
int SetupGetKeyF(char *key, int *size, short *client_id, short *days_count, int *supported_bits)
{
    return 1; /* SETUP_KEY_NOT_FOUND */
}

int SetupSetKeyF(const char *key)
{
    return 2; /* invalid key */
}
