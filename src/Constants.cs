/*
 * Holds shared static values: a default date at the Unix epoch, a screen tag name, and the support
 * contact addresses and email subjects.
 */
using System;
namespace GalneZa.Pebble.Client
{
    internal class Constants
    {        
        /// <summary>
        /// These are mutable static fields, not const or readonly, so any code can reassign them at
        /// run time.
        /// </summary>
        public static DateTime DEFAULT_GRUNT_DATETIME = new DateTime(1970, 1, 1);

        public static string TAG_SCREEN = "Screen";


        public static string PAYMENT_EMAIL_ADDRESS = "payment-help@support.example";
        public static string PAYMENT_EMAIL_SUBJECT = "Pot Profit Payment Issue";

        public static string FAQ_ADDRESS = "https://support.example/faq";

        public static string BUG_EMAIL_ADDRESS = "bug-help@support.example";
        public static string BUG_EMAIL_SUBJECT = "Pot Profit Bug Report";
    }
}
