/*
 * Subclass of Android's AsyncQueryHandler, bound to the given ContentResolver, that adds no
 * behaviour of its own.
 */
using Android.Content;
using Android.Database;
using Android.OS;

namespace Gartetro.Native.Platforms.Android.BadgeProviders;

public class MyHandler(ContentResolver cr) : AsyncQueryHandler(cr) {}
