/*
 * Exception whose only constructor sets a fixed message asking the user to check the Apple Mobile
 * Device service.
 */
using System;

namespace IPhoneConnector
{
    public class IPhoneNotificationException : Exception
    {
        public IPhoneNotificationException()
            : base(
                "Couldn't listen for iPhone connections. Please check that the Apple Mobile Device service is installed and running."
            )
        {
        }
    }
}
