/*
 * Installs a TLS certificate check on the process-wide ServicePointManager callback for as long as
 * the object lives. Construction adds a delegate and Dispose removes it, so the scope belongs in a
 * using block around the request. The delegate applies ValidateSSLCertificate to the request given
 * at construction, or to every connection when that request is null. Other senders go to the
 * callback that was installed before, or to a plain no-errors test. ValidateSSLCertificate records
 * why it failed in ErrorType and the matching detail properties.
 */
using HPSACommand;
using System;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace IXVEVO.SupportFramework.ServiceManager.Utilities
{
    public class ServerCertificateValidationScope : IDisposable
    {
        /// <summary>
        /// 0 means the subject matched, 1 a chain status error, 2 another policy error, 3 a subject
        /// mismatch and 4 an exception. It starts at 0.
        /// </summary>
        private int _ErrorType;
        private int _ChainStatusFlagsError;
        private int _PolicyError;

        private readonly RemoteCertificateValidationCallback _callback;
        private bool _ignoreCertSubjectCheck;

        public int ErrorType { get { return _ErrorType; } }
        public int X509ChainStatusFlagsError { get { return _ChainStatusFlagsError; } }
        public int PolicyError { get { return _PolicyError; } }

        /// <summary>
        /// Runs once per process before first use and sets the default per-host connection limit
        /// for ServicePoints created after it.
        /// </summary>
        static ServerCertificateValidationScope()
        {
            ServicePointManager.DefaultConnectionLimit = 15;
        }

        /// <summary>
        /// Installs no callback; a later Dispose then removes a null delegate, which leaves the
        /// installed callback unchanged.
        /// </summary>
        public ServerCertificateValidationScope()
        {

        }

        /// <summary>
        /// Chains to the one-argument constructor first, so the callback is already installed when
        /// the flag is set. The flag is read only when a connection is validated.
        /// </summary>
        public ServerCertificateValidationScope(object request, bool ignoreCertSubjectCheck=false)
            : this(request)
        {
            _ignoreCertSubjectCheck = ignoreCertSubjectCheck;
        }

        public ServerCertificateValidationScope(object request)
        {
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage($"ServerCertificateValidationScope: setting up callback", DebugLog.IndentType.None);
                }
                // Captured before += runs. Because += appends, both the earlier callback and this
                // one run on each check, and the value that counts is the one from this delegate,
                // which is last in the list.
                var previous = ServicePointManager.ServerCertificateValidationCallback;

                // The sender is compared by reference. A connection for any other request is
                // passed to the captured callback, or accepted only when there are no policy
                // errors if nothing was installed before.
                _callback = ((sender, certificate, chain, errors) =>
                    (sender == request || request == null) ?
                    ValidateSSLCertificate(sender, certificate, chain, errors) :
                    (previous == null ?
                    (errors == SslPolicyErrors.None) : previous(sender, certificate, chain, errors)));
            }
            ServicePointManager.ServerCertificateValidationCallback += _callback;
        }

        public void Dispose()
        {
            if (ServicePointManager.ServerCertificateValidationCallback != null)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage($"ServerCertificateValidationScope: removing callback", DebugLog.IndentType.None);
                }
                // -= removes only this scope's delegate from the combined list and leaves any
                // others in place.
                ServicePointManager.ServerCertificateValidationCallback -= _callback;
            }
        }

        public bool ValidateSSLCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            try
            {
                if (DebugLog.IsDebug) { DebugLog.LogDebugMessage($"Enter into function ValidateSSLCertificate", DebugLog.IndentType.None); }

                // With no policy errors at all, the certificate still goes on to the subject check
                // below.
                if (sslPolicyErrors != SslPolicyErrors.None)
                {
                    // When a chain error is reported but every chain status is NoError, validation
                    // goes on to the other policy errors and then the subject check below.
                    if ((sslPolicyErrors & SslPolicyErrors.RemoteCertificateChainErrors) == SslPolicyErrors.RemoteCertificateChainErrors)
                    {
                        if (chain != null && chain.ChainStatus != null)
                        {
                            foreach (X509ChainStatus chainStatus in chain.ChainStatus)
                            {
                                if (chainStatus.Status != X509ChainStatusFlags.NoError)
                                {
                                    if (DebugLog.IsDebug) { DebugLog.LogDebugMessage($"There're ssl errors: {chainStatus.StatusInformation}", DebugLog.IndentType.None); }
                                    _ErrorType = 1;
                                    // Only the first status that is not NoError is recorded, with
                                    // its X509ChainStatusFlags value stored as an int.
                                    _ChainStatusFlagsError = (int)chainStatus.Status;

                                    return false;
                                }
                            }
                        }

                    }
                    // Any remaining flag, such as a name mismatch or a missing certificate, fails
                    // with ErrorType 2. PolicyError holds the whole flag set, chain flag included.
                    if ((sslPolicyErrors & ~SslPolicyErrors.RemoteCertificateChainErrors) != SslPolicyErrors.None)
                    {
                        if (DebugLog.IsDebug) { DebugLog.LogDebugMessage($"There're other ssl policy errors: {sslPolicyErrors}", DebugLog.IndentType.None); }
                        _ErrorType = 2;
                        _PolicyError = (int)sslPolicyErrors;

                        return false;
                    }
                }

                // Skipping the subject check returns true without touching ErrorType, so it keeps
                // whatever an earlier call left.
                if (_ignoreCertSubjectCheck)
                {
                    return true;
                }

                var request = sender as HttpWebRequest;
                if (DebugLog.IsDebug) { DebugLog.LogDebugMessage("check certificate subject", DebugLog.IndentType.None); }

                X509Certificate2 certificate2 = new X509Certificate2(certificate);
                string subject = certificate2.Subject;
                if (DebugLog.IsDebug) { DebugLog.LogDebugMessage($"{subject}", DebugLog.IndentType.None); }
                // The subject is lower-cased and tested for any of five fixed substrings. A match
                // anywhere in the distinguished name passes, not only in a particular attribute.
                if (subject.ToLowerInvariant().Contains("o=hp inc")
                    || subject.ToLowerInvariant().Contains(".corp.example")
                    || subject.ToLowerInvariant().Contains(".support.example")
                    || subject.ToLowerInvariant().Contains(".cloud.support.example")
                    || subject.ToLowerInvariant().Contains(".cloud.example"))
                {
                    if (request != null && DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage($"current certificate is a valid hp certificate, the request is from: {request.Address}", DebugLog.IndentType.None);
                    }
                    _ErrorType = 0;
                    return true;
                }
                else
                {
                    _ErrorType = 3;
                    return false;
                }
            }
            catch (Exception e)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage($"exception in ValidateSSLCertificate: { e.Message }", DebugLog.IndentType.None);
                    DebugLog.LogDebugMessage($"Stacktrace: {e.StackTrace}", DebugLog.IndentType.None);
                }
                // Any exception during validation rejects the connection and records ErrorType 4.
                _ErrorType = 4;
                return false;
            }
        }
    }
}
