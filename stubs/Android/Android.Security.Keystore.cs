// Stand-in for Android.Security.Keystore (Android platform): the description of a key that the Android keystore generates.
namespace Android.Security.Keystore;

[Flags]
public enum KeyStorePurpose { Encrypt = 1, Decrypt = 2 }

public sealed class KeyGenParameterSpec : Java.Lang.Object, Java.Security.Spec.IAlgorithmParameterSpec
{
    KeyGenParameterSpec() { }

    public string KeystoreAlias { get; private set; }

    public sealed class Builder : Java.Lang.Object
    {
        readonly KeyGenParameterSpec _spec;

        public Builder(string keystoreAlias, KeyStorePurpose purposes) => _spec = new() { KeystoreAlias = keystoreAlias };

        public Builder SetBlockModes(params string[] blockModes) => this;
        public Builder SetEncryptionPaddings(params string[] paddings) => this;
        public Builder SetKeySize(int keySize) => this;
        public Builder SetUserAuthenticationRequired(bool required) => this;
        public KeyGenParameterSpec Build() => _spec;
    }
}

/// <summary>Thrown when a key that needs user authentication became unusable (the enrolled biometrics changed).</summary>
public class KeyPermanentlyInvalidatedException : Java.Lang.Exception;
