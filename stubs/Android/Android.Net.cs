// Stand-in for Android.Net (Android platform): Uri and the TLS error (Android.Net.Http.SslError) that the web view reports.
namespace Android.Net
{
    /// <summary>An immutable URI reference as Android parses it (any scheme, kept as written).</summary>
    public sealed class Uri : Java.Lang.Object, Android.OS.IParcelable
    {
        readonly string _text;

        Uri(string text) => _text = text;

        public static Uri Parse(string uriString) => uriString == null ? throw new ArgumentNullException(nameof(uriString)) : new Uri(uriString);

        public string Scheme => _text.IndexOf(':') is > 0 and var i ? _text[..i].ToLowerInvariant() : null;

        public override string ToString() => _text;
        public override bool Equals(object obj) => obj is Uri other && other._text == _text;
        public override int GetHashCode() => _text.GetHashCode();
    }
}

namespace Android.Net.Http
{
    public enum SslErrorType { Notyetvalid = 0, Expired = 1, Idmismatch = 2, Untrusted = 3, Invalid = 5 }

    /// <summary>A TLS failure of a page load: the most severe error, the url and the server's certificate.</summary>
    public sealed class SslError(SslErrorType primaryError, SslCertificate certificate, string url) : Java.Lang.Object
    {
        public SslErrorType PrimaryError { get; } = primaryError;
        public SslCertificate Certificate { get; } = certificate;
        public string Url { get; } = url;
        public override string ToString() => $"primary error: {(int)PrimaryError} certificate: {Certificate} on URL: {Url}";
    }

    public sealed class SslCertificate : Java.Lang.Object
    {
        public SslCertificate(System.Security.Cryptography.X509Certificates.X509Certificate2 certificate)
        {
            IssuedBy = new DName(certificate.Issuer);
            IssuedTo = new DName(certificate.Subject);
            ValidNotBeforeDate = certificate.NotBefore;
            ValidNotAfterDate = certificate.NotAfter;
        }

        public DName IssuedBy { get; }
        public DName IssuedTo { get; }
        public DateTime ValidNotBeforeDate { get; }
        public DateTime ValidNotAfterDate { get; }
        public override string ToString() => $"Issued to: {IssuedTo};\nIssued by: {IssuedBy};\n";

        public sealed class DName(string name) : Java.Lang.Object
        {
            public override string ToString() => name;
        }
    }
}
