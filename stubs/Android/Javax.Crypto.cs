// Stand-in for Javax.Crypto (Java runtime of Xamarin.Android): ciphers and secret-key generation (keys of the Android keystore provider go into its key store).
using Android.Security.Keystore;

namespace Javax.Crypto;

public interface ISecretKey : Java.Security.IKey { }

public enum CipherMode { EncryptMode = 1 }

public sealed class Cipher : Java.Lang.Object
{
    Cipher(string transformation) => Algorithm = transformation;

    /// <summary>The transformation, e.g. "AES/GCM/NoPadding".</summary>
    public string Algorithm { get; }

    public static Cipher GetInstance(string transformation) => new(transformation);

    public void Init(CipherMode mode, Java.Security.IKey key)
    {
        var algorithm = Algorithm.Split('/')[0];
        if (!string.Equals(key?.Algorithm, algorithm, StringComparison.OrdinalIgnoreCase))
            throw new Java.Lang.Exception($"Unsupported key algorithm {key?.Algorithm} for {Algorithm}");
    }
}

public sealed class KeyGenerator : Java.Lang.Object
{
    readonly string _algorithm, _provider;
    KeyGenParameterSpec _spec;

    KeyGenerator(string algorithm, string provider) { _algorithm = algorithm; _provider = provider; }

    public static KeyGenerator GetInstance(string algorithm, string provider) => new(algorithm, provider);

    public void Init(Java.Security.Spec.IAlgorithmParameterSpec spec) => _spec = spec as KeyGenParameterSpec;

    /// <summary>A new key; the Android keystore provider keeps it under the spec's alias.</summary>
    public ISecretKey GenerateKey()
    {
        var key = new SecretKey(_algorithm);
        if (_provider == "AndroidKeyStore" && _spec != null)
            Java.Security.KeyStore.GetInstance(_provider).SetEntry(_spec.KeystoreAlias, key);
        return key;
    }

    sealed class SecretKey(string algorithm) : Java.Lang.Object, ISecretKey
    {
        public string Algorithm { get; } = algorithm;
    }
}
