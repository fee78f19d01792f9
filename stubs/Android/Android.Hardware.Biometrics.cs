// Stand-in for Android.Hardware.Biometrics and Android.OS.CancellationSignal (Android platform): the system's biometric prompt and manager; the stand-in device has no biometric sensor.
using StandIn;

namespace Android.Hardware.Biometrics
{
    public enum BiometricCode { ErrorHwUnavailable = 1, ErrorNoHardware = 12 }

    public enum BiometricErrorCode { UserCanceled = 10 }

    [Flags]
    public enum BiometricManagerAuthenticators { BiometricStrong = 0xF }

    public class BiometricManager : Java.Lang.Object
    {
        /// <summary>The stand-in device has no biometric hardware.</summary>
        public BiometricCode CanAuthenticate(int authenticators) => BiometricCode.ErrorNoHardware;
    }

    /// <summary>The system's biometric dialog: shown (logged) on Authenticate; only the user answers it.</summary>
    public class BiometricPrompt : Java.Lang.Object
    {
        string _package, _title, _description, _negativeText;

        /// <summary>
        /// Android shows a dialog, reports the outcome through the callback on the executor, and
        /// lets the signal cancel it; this stub only logs the prompt, so no callback method is ever
        /// called.
        /// </summary>
        public void Authenticate(CryptoObject crypto, Android.OS.CancellationSignal cancel, Java.Util.Concurrent.IExecutor executor, AuthenticationCallback callback)
        {
            DeviceState.Log($"biometric prompt: package={_package} title=\"{_title}\" description=\"{_description}\" negative=\"{_negativeText}\" crypto={crypto?.Cipher?.Algorithm}");
        }

        public class Builder(Android.Content.Context context) : Java.Lang.Object
        {
            readonly BiometricPrompt _prompt = new() { _package = context.PackageName };

            public Builder SetTitle(string title) { _prompt._title = title; return this; }
            public Builder SetDescription(string description) { _prompt._description = description; return this; }

            public Builder SetNegativeButton(string text, Java.Util.Concurrent.IExecutor executor, Android.Content.IDialogInterfaceOnClickListener listener)
            {
                _prompt._negativeText = text;
                return this;
            }

            public BiometricPrompt Build() => _prompt;
        }

        public abstract class AuthenticationCallback : Java.Lang.Object
        {
            public virtual void OnAuthenticationError(BiometricErrorCode errorCode, Java.Lang.ICharSequence errString) { }
            public virtual void OnAuthenticationSucceeded(AuthenticationResult result) { }
            public virtual void OnAuthenticationFailed() { }
        }

        public class AuthenticationResult : Java.Lang.Object { }

        public class CryptoObject(Javax.Crypto.Cipher cipher) : Java.Lang.Object
        {
            public Javax.Crypto.Cipher Cipher { get; } = cipher;
        }
    }
}

namespace Android.OS
{
    public sealed class CancellationSignal : Java.Lang.Object { }
}
