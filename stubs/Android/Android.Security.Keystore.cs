// Stand-in for Android.Security.Keystore (Android platform): the description of a key that the Android keystore generates.
namespace Android.Security.Keystore;

[Flags]
public enum KeyStorePurpose { Encrypt = 1, Decrypt = 2 }

public sealed class KeyGenParameterSpec : Java.Lang.Object, Java.Security.Spec.IAlgorithmParameterSpec
{
    KeyGenParameterSpec() { }

    public string KeystoreAlias { get; private set; }
    public KeyStorePurpose Purposes { get; private set; }
    public string[] BlockModes { get; private set; } = [];
    public string[] EncryptionPaddings { get; private set; } = [];
    public int KeySize { get; private set; } = -1;
    public bool IsUserAuthenticationRequired { get; private set; }

    public sealed class Builder(string keystoreAlias, KeyStorePurpose purposes) : Java.Lang.Object
    {
        readonly KeyGenParameterSpec _spec = new() { KeystoreAlias = keystoreAlias, Purposes = purposes };

        public Builder SetBlockModes(params string[] blockModes) { _spec.BlockModes = blockModes; return this; }
        public Builder SetEncryptionPaddings(params string[] paddings) { _spec.EncryptionPaddings = paddings; return this; }
        public Builder SetKeySize(int keySize) { _spec.KeySize = keySize; return this; }
        public Builder SetUserAuthenticationRequired(bool required) { _spec.IsUserAuthenticationRequired = required; return this; }
        public KeyGenParameterSpec Build() => _spec;
    }
}

/// <summary>Thrown when a key that needs user authentication became unusable (the enrolled biometrics changed).</summary>
public class KeyPermanentlyInvalidatedException : Java.Lang.Exception
{
    public KeyPermanentlyInvalidatedException() { }
    public KeyPermanentlyInvalidatedException(string message) : base(message) { }
}
