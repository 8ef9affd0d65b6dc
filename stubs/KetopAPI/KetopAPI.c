/* Stand-in for the teach pendant's native device library KetopAPI: it has no device to talk to. */

/* Clears the device's count of failed start-ups: here there is none to clear, so it reports success. */
unsigned char KtpClearStartupFailCount(void)
{
    return 0;
}
