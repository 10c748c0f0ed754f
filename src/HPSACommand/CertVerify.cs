using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace HPSACommand
{
    public static class CertVerify
    {
        private static List<string> certDataValid { get; set; } = new List<string>
            {
                "6B0137A22CD170E7A81AE9F3A72E772C1E005AF710D58842001B53FD7BBBEF24",
                "CCFD3D182DD602A283A9BF5A1A8492D4B3C5A5B6092AF28A2BDD1C8238F647BB",
                "894B1364F28BDC89BDF8F7CCB36A6B3132701C9F4005791924F236D2E0123FE0",
                "7242684FE42073069AB6A32588F92CD5C4472FC96FBF4F2ED4D27EB783650A6E",
                "8C02D2258B54C300AEDABFF9A4F48E92E493C4444FE6E9BF6C11EA3F1DE6A3F8",
                "883FBFE443E07F34B124289D4945308BB940080E59E2B8B49C931B2A427D55F9",
                "ADBE741362C85F58B3B2285AE79D138F73C5FB6329872C981ABFFA27DA42F81D",
                "D6E4A03A2D8CD1419C2F235111A05A9757795DCBF15644B71138F0D9B6FC9229",
            };

        private static readonly Dictionary<string, string> certSubject0 = new Dictionary<string, string>()
        {
            {"CN", "IXVEVO Inc."},
            {"OU", "IXVEVO Cybersecurity"},
            {"O", "IXVEVO Inc."},
            {"L", "Palo Alto"},
            {"S", "CA"},
            {"C", "US"},
        };

        private static readonly Dictionary<string, string> certSubject1 = new Dictionary<string, string>()
        {
            {"CN", "IXVEVO Inc."},
            {"OU", "IXVEVO Cybersecurity"},
            {"O", "IXVEVO Inc."},
            {"L", "Palo Alto"},
            {"S", "California"},
            {"C", "US"},
        };

        private static List<Dictionary<string, string>> CertsSubjectValid { get; set; } = new List<Dictionary<string, string>> { certSubject0, certSubject1 };

        public static bool IsCertDataValid(byte[] inputCert)
        {
            if (inputCert == null || inputCert.Length == 0) return false;
            bool ret = false;
            try
            {
                using (HashAlgorithm sha256 = SHA256.Create())
                {
                    byte[] hash = sha256.ComputeHash(inputCert);
                    var result = string.Concat(Array.ConvertAll(hash, x => x.ToString("X2")));
                    for (int i = 0; i < certDataValid.Count; i++)
                    {
                        if (string.Compare(certDataValid[i], result, true) == 0)
                        {
                            ret = true;
                            break;
                        }
                    }
                }
            }
            catch (Exception exc)
            {
#if VS_DEBUG
                System.Diagnostics.Debug.WriteLine("CertVerify - IsCertDataValid() - Exception: " + exc.Message);
#endif
            }
            return ret;
        }

        internal static Dictionary<string, string> SplitCertSubject(string subjectCert)
        {
            Dictionary<string, string> kvp = new Dictionary<string, string>();
            try
            {
                char[] kvSeparators = new char[] { '=' };
                char[] keySeparators = new char[] { ',' };
                string[] keyValuePairs = subjectCert.Split(keySeparators, StringSplitOptions.RemoveEmptyEntries);
                foreach (var ls in keyValuePairs.Select(s => s.Split(kvSeparators)))
                {
                    kvp.Add(ls[0].Trim(), ls[1].Trim());
                }
            }
            catch (Exception exc)
            {
                kvp = null;
#if VS_DEBUG
                System.Diagnostics.Debug.WriteLine("CertVerify - SplitCertSubject() - Exception: " + exc.Message);
#endif
            }

            return kvp;
        }

        public static bool IsCertSubject(string subjectCert)
        {
            bool ret = false;
            Dictionary<string, string> kvpCert = SplitCertSubject(subjectCert);
            if (kvpCert == null) return ret;

            if (kvpCert.Count == 5 && !kvpCert.ContainsKey("OU"))
            {
                kvpCert.Add("OU", "IXVEVO Cybersecurity");
            }

            if (kvpCert.Count == 6)
            {
                foreach (var kvps in CertsSubjectValid)
                {
                    try
                    {
                        var result = kvps.Where(s => kvpCert[s.Key] != s.Value)
                                      .ToDictionary(s => s.Key, entry => entry.Value);
                        if(result.Count == 0)
                        {
                            ret = true;
                            break;
                        }
                    }
                    catch
                    {}
                }
            }

            return ret;
        }

    }

}
