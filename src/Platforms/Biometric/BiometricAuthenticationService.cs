/*
 * Provides biometric sign-in on Android for a user token: it reports whether strong biometrics can
 * be used, shows a system biometric prompt bound to an AES/GCM cipher whose key sits in the
 * Android keystore and needs user authentication, and keeps a PIN in secure storage per token.
 * AuthenticateAsync checks the token and OS version and then hands off to
 * InternalAuthenticateAsync. That method builds the prompt on the main thread and turns the
 * prompt's callbacks into one result through task completion sources. Keystore key names and
 * storage names both come from the upper-cased token, so RemoveAuthentication clears the keystore
 * key and the stored PIN for a token together.
 */
using System.Runtime.Versioning;
using Android.Content;
using Android.Hardware.Biometrics;
using Android.Security.Keystore;
using Android.OS;
using Java.Security;
using Java.Util.Concurrent;
using Javax.Crypto;
using Gartetro.Native.Enums;
using Gartetro.Native.Models.Biometric;
using Gartetro.Native.Platforms.Biometric;
using Gartetro.Native.Services.Interfaces;

namespace Gartetro.Native.Platforms.Biometric;


#pragma warning disable CA1416
public class BiometricAuthenticationService : IBiometricAuthenticationService
{
    /// <summary>
    /// These values set up both the generated keystore key and the cipher that uses it, so the two
    /// must stay in step.
    /// </summary>
    private const string ENCRYPTION_BLOCK_MODE = "GCM";
    private const string ENCRYPTION_ALGORITHM = "AES";
    private const string ENCRYPTION_PADDING = "NoPadding";
    private const string KEYSTORE_NAME = "AndroidKeyStore";
    private const int KEY_SIZE = 256;

    private readonly IAppService _appService;

    public BiometricAuthenticationService(IAppService appService)
    {
        _appService = appService;
    }

    /// <summary>
    /// Forwards each platform callback to an optional delegate after calling the base
    /// implementation, so the service can be written as lambdas.
    /// </summary>
    private class AuthenticationCallback : BiometricPrompt.AuthenticationCallback
    {
        public Action<BiometricPrompt.AuthenticationResult>? OnSucceeded { get; set; }
        public Action? OnFailed { get; set; }
        public Action<int, string>? OnError { get; set; }

        [SupportedOSPlatform("android28.0")]
        public override void OnAuthenticationError(BiometricErrorCode errorCode, Java.Lang.ICharSequence errString)
        {
            base.OnAuthenticationError(errorCode, errString);

            // The platform error code is passed on as an int, so handlers compare it against
            // BiometricErrorCode values by casting.
            OnError?.Invoke((int)errorCode, errString.ToString());
        }

        [SupportedOSPlatform("android28.0")]
        public override void OnAuthenticationSucceeded(BiometricPrompt.AuthenticationResult result)
        {
            base.OnAuthenticationSucceeded(result);

            OnSucceeded?.Invoke(result);
        }

        [SupportedOSPlatform("android28.0")]
        public override void OnAuthenticationFailed()
        {
            base.OnAuthenticationFailed();

            OnFailed?.Invoke();
        }
    }

    /// <summary>
    /// Java-side click listener for the prompt's negative button, which raises OnClicked on each
    /// click.
    /// </summary>
    private class DialogInterfaceOnClickListener : Java.Lang.Object, IDialogInterfaceOnClickListener
    {
        public Action? OnClicked { get; set; }

        public void OnClick(IDialogInterface? dialog, int which) => OnClicked?.Invoke();
    }


    /// <summary>
    /// Below API 30 the code reports hardware as unavailable, because the CanAuthenticate overload
    /// that takes authenticator flags needs API 30. On newer versions the BiometricManager status
    /// comes back unchanged as an int.
    /// </summary>
    public int GetBiometricAvailabilityCode()
    {
        if (!OperatingSystem.IsAndroidVersionAtLeast(30, 0, 0, 0))
        {
            return (int)BiometricCode.ErrorHwUnavailable;
        }

        BiometricManager biometricManager = (BiometricManager)Platform.AppContext.GetSystemService(Context.BiometricService);

        // Only strong biometrics count, and strong biometrics are what a crypto-bound prompt
        // needs.
        var code = biometricManager.CanAuthenticate((int)BiometricManagerAuthenticators.BiometricStrong);
        return (int)code;
    }


    public async Task<BiometricAuthenticatorResult> AuthenticateAsync(string userToken, string promptTitle)
    {
        if (string.IsNullOrWhiteSpace(userToken))
        {
            return new()
            {
                Status = BiometricStatus.Error,
                ErrorCode = BiometricErrorCodes.BiometricUnknownError,
                ErrorMessage = "User token is required."
            };
        }

        // The prompt needs API 28. This is lower than the API 30 floor in
        // GetBiometricAvailabilityCode.
        if (!OperatingSystem.IsAndroidVersionAtLeast(28, 0, 0, 0))
        {
            return new()
            {
                Status = BiometricStatus.Error,
                ErrorCode = BiometricErrorCodes.BiometricNotAvailable,
                ErrorMessage = $"Biometric is not available on android version {_appService.GartetroAppInfo.OsVersion}. Requires at least version 28+"
            };
        }

        return await InternalAuthenticateAsync(userToken, promptTitle);
    }


    [SupportedOSPlatform("android28.0")]
    private static async Task<BiometricAuthenticatorResult> InternalAuthenticateAsync(string userToken, string promptTitle)
    {
        // Every path inside the main-thread lambda sets this source: success and both catch
        // blocks. Awaiting it therefore always yields an outcome once the lambda finishes.
        TaskCompletionSource<BiometricAuthenticatorResult> resultTask = new();

        await MainThread.InvokeOnMainThreadAsync(async () =>
        {
            // Takes the first outcome from the callbacks or the Cancel button. TrySetResult
            // ignores any later outcome instead of throwing.
            TaskCompletionSource<BiometricAuthenticatorResult> callbackTask = new();

            // Runs the authentication callbacks and the negative-button click off the main thread.
            // It is shut down in finally once an outcome is known.
            IExecutorService executorService = Executors.NewSingleThreadExecutor();

            // OnFailed does nothing, because a rejected attempt leaves the prompt open for another
            // try. Only success, an error or a cancel completes the task.
            AuthenticationCallback executorCallback = new AuthenticationCallback
            {
                OnSucceeded = (result => callbackTask.TrySetResult(new(BiometricStatus.Success))),
                OnFailed = () => { },
                OnError = ((errorCode, errorString) =>
                {
                    if (!OperatingSystem.IsAndroidVersionAtLeast(28, 0, 0, 0))
                    {
                        return;
                    }

                    // A user cancel maps to Cancelled. Every other error code maps to a
                    // failed-authentication error that carries the platform's message.
                    switch (errorCode)
                    {
                        case (int)BiometricErrorCode.UserCanceled:
                            callbackTask.TrySetResult(
                               new BiometricAuthenticatorResult(BiometricStatus.Cancelled));
                            break;
                        default:
                            callbackTask.TrySetResult(
                                new BiometricAuthenticatorResult()
                                {
                                    Status = BiometricStatus.Error,
                                    ErrorCode = BiometricErrorCodes.BiometricAuthenticationFailed,
                                    ErrorMessage = errorString,
                                });
                            break;
                    }
                })
            };

            // The Cancel button completes with the same Cancelled result as a user cancel reported
            // through the error callback.
            BiometricPrompt prompt = new BiometricPrompt.Builder(Platform.AppContext)
                .SetTitle(promptTitle)
                .SetDescription("Authenticate using your biometric credential")
                .SetNegativeButton("Cancel", executorService, new DialogInterfaceOnClickListener
                {
                    OnClicked = () => callbackTask.TrySetResult(new BiometricAuthenticatorResult(BiometricStatus.Cancelled))
                })
                .Build();

            try
            {
                // Building the crypto object can throw before the prompt ever shows. A keystore
                // key that has been permanently invalidated, for example after biometric
                // enrollment changes, ends up in the first catch as BiometricChanged.
                prompt.Authenticate(GetOrCreateCryptoObject(userToken), new CancellationSignal(), executorService, executorCallback);
                // The await yields the main thread while the prompt is up, so the UI is not
                // blocked.
                BiometricAuthenticatorResult result = await callbackTask.Task;

                resultTask.TrySetResult(result);
            }
            catch (KeyPermanentlyInvalidatedException ex)
            {
                resultTask.TrySetResult(
                   new BiometricAuthenticatorResult()
                   {
                       Status = BiometricStatus.Error,
                       ErrorMessage = ex.Message,
                       ErrorCode = BiometricErrorCodes.BiometricChanged
                   });
            }
            catch (Exception ex)
            {
                resultTask.TrySetResult(
                   new BiometricAuthenticatorResult()
                   {
                       Status = BiometricStatus.Error,
                       ErrorMessage = ex.Message,
                       ErrorCode = BiometricErrorCodes.BiometricUnknownError
                   });
            }
            finally
            {
                executorService.Shutdown();
            }
        });

        return await resultTask.Task;
    }


    /// <summary>
    /// Returns the stored PIN, or null when the token is blank or nothing is stored.
    /// </summary>
    public async Task<string?> GetAuthenticationAsync(string userToken)
    {
        if (string.IsNullOrWhiteSpace(userToken))
        {
            return null;
        }

        return await SecureStorage.GetAsync(GetStorageKeyName(userToken));
    }


    /// <summary>
    /// Deletes the keystore key and the stored PIN. It returns true for any non-blank token, even
    /// if neither existed.
    /// </summary>
    public bool RemoveAuthentication(string userToken)
    {
        if (string.IsNullOrWhiteSpace(userToken))
        {
            return false;
        }

        RemoveSecretKey(GetKeyName(userToken));
        SecureStorage.Remove(GetStorageKeyName(userToken));
        return true;
    }


    /// <summary>
    /// The PIN goes into secure storage as given. The biometric keystore key is not used to encrypt
    /// it.
    /// </summary>
    public async Task<bool> SaveAuthenticationAsync(string userToken, string pinCode)
    {
        if (string.IsNullOrWhiteSpace(userToken))
        {
            return false;
        }

        await SecureStorage.SetAsync(GetStorageKeyName(userToken), pinCode);
        return true;
    }

    /// <summary>
    /// True only when a non-blank PIN is stored for the token.
    /// </summary>
    public async Task<bool> IsPinStoredAsync(string userToken)
    {
        return !string.IsNullOrWhiteSpace(await GetAuthenticationAsync(userToken));
    }

    private static void RemoveSecretKey(string keyName)
    {
        var keyStore = GetKeyStore();

        // The entry is deleted only if a key exists under that name.
        if (keyStore.GetKey(keyName, null) != null)
        {
            keyStore.DeleteEntry(keyName);
        }
    }

    [SupportedOSPlatform("android28.0")]
    private static BiometricPrompt.CryptoObject GetOrCreateCryptoObject(string userToken)
    {
        // Produces "AES/GCM/NoPadding" from the constants.
        var cipher = Cipher.GetInstance($"{ENCRYPTION_ALGORITHM}/{ENCRYPTION_BLOCK_MODE}/{ENCRYPTION_PADDING}");

        var key = GetOrCreateSecretKey(GetKeyName(userToken));
        // No IV is supplied, so the provider chooses one. This class never uses the cipher to
        // encrypt data; it only ties the prompt to the key, which needs user authentication.
        cipher.Init(CipherMode.EncryptMode, key);

        return new BiometricPrompt.CryptoObject(cipher!);
    }

    /// <summary>
    /// Reuses the key already in the keystore under this name, so repeat prompts for a token share
    /// one key. A new key is created only on first use or after removal.
    /// </summary>
    private static IKey GetOrCreateSecretKey(string keyName)
    {
        var keyStore = GetKeyStore();
        var secretKey = keyStore.GetKey(keyName, null);

        if (secretKey != null)
        {
            return secretKey;
        }

        return CreateSecretKey(keyName);
    }

    private static IKey CreateSecretKey(string keyName)
    {
        // Requiring user authentication makes the key usable only through a successful biometric
        // prompt.
        var builder = new KeyGenParameterSpec.Builder(keyName, KeyStorePurpose.Encrypt | KeyStorePurpose.Decrypt);
        builder.SetBlockModes(ENCRYPTION_BLOCK_MODE)
          .SetEncryptionPaddings(ENCRYPTION_PADDING)
          .SetKeySize(KEY_SIZE)
          .SetUserAuthenticationRequired(true);

        KeyGenParameterSpec keyGenParameterSpec = builder.Build();

        // Creating the generator from the Android keystore provider generates and keeps the key
        // inside that keystore.
        var keyGenerator = KeyGenerator.GetInstance(ENCRYPTION_ALGORITHM, KEYSTORE_NAME)!;
        keyGenerator.Init(keyGenParameterSpec);

        return keyGenerator.GenerateKey()!;
    }

    /// <summary>
    /// Token "abc-1" gives "BIOMETRIC_SECRET_KEY_ABC-1". Tokens that differ only in letter case
    /// share the same key.
    /// </summary>
    private static string GetKeyName(string userToken) =>
       $"BIOMETRIC_SECRET_KEY_{userToken}".ToUpper();

    /// <summary>
    /// Token "abc-1" gives "BIOMETRIC_STORAGE_KEY_ABC-1". As with the key name, case differences in
    /// the token collapse to one entry.
    /// </summary>
    private static string GetStorageKeyName(string userToken) =>
        $"BIOMETRIC_STORAGE_KEY_{userToken}".ToUpper();

    private static KeyStore GetKeyStore()
    {
        var keyStore = KeyStore.GetInstance(KEYSTORE_NAME)!;
        // The Android keystore takes a null load parameter and must be loaded before GetKey or
        // DeleteEntry.
        keyStore.Load(null);

        return keyStore;
    }
}
#pragma warning restore CA1416
