/*
 * Computes and checks a SHA-512 fingerprint over a consent's key fields, status, request details
 * and dates, so a consent whose fields no longer match its Checksum can be detected.
 * ConsentRepository.Save stores the value from CalculateChecksum, and ValidateChecksum recomputes
 * it and compares.
 */
using System;
using Norrovia.Core;
using System.Collections.Generic;
using System.Text;
using System.Security.Cryptography;

namespace Norrovia.DataProcessing
{
    /// <summary>
    /// Provides operations for validation and calcualtion consent checksum
    /// </summary>
    public static class ConsentChecksum
    {
        /// <summary>
        /// Checks that consent checksum is valid
        /// </summary>
        /// <param name="consent">Consent</param>
        /// <returns><see langword="true"/> if valid</returns>
        public static bool ValidateChecksum(Consent consent)
        {
            Ensure.Argument.NotNull(consent, nameof(consent));

            // A null or empty stored checksum is never valid; otherwise the comparison is ordinal
            // and case-sensitive, matching the upper-case hex produced below.
            return !string.IsNullOrEmpty(consent.Checksum) && string.Equals(consent.Checksum, CalculateChecksum(consent));
        }

        /// <summary>
        /// Calulates checksum of consent
        /// </summary>
        /// <param name="consent">Consent</param>
        /// <returns>Checksum for specified consent</returns>
        public static string CalculateChecksum(Consent consent)
        {
            Ensure.Argument.NotNull(consent, nameof(consent));

            // Dates are formatted to whole seconds, so differences below a second do not change
            // the hash; the status is hashed as its integer value.
            var parameters = new Dictionary<string, string>
            {
                { nameof(Consent.ActivityId), consent.ActivityId },
                { nameof(Consent.SubjectId), consent.SubjectId },
                { nameof(Consent.SubjectType), consent.SubjectType },
                { nameof(Consent.Status), ((int)consent.Status).ToString() },
                { $"{nameof(Consent.RequestInfo)}.{nameof(ConsentRequestInfo.Url)}", consent.RequestInfo.Url },
                { $"{nameof(Consent.RequestInfo)}.{nameof(ConsentRequestInfo.UserAgent)}", consent.RequestInfo.UserAgent },
                { $"{nameof(Consent.RequestInfo)}.{nameof(ConsentRequestInfo.UserHostAddress)}", consent.RequestInfo.UserHostAddress },
                { nameof(Consent.CreatedDate), consent.CreatedDate.ToString("yyyy-MM-dd HH:mm:ss") },
                { nameof(Consent.UpdatedDate), consent.UpdatedDate.ToString("yyyy-MM-dd HH:mm:ss") }
            };

            // string.Join renders each pair with KeyValuePair.ToString, so the hashed text looks
            // like '[ActivityId, a]|[SubjectId, s]|…', and a null value leaves an empty slot after
            // the comma.
            return CalculateChecksum(string.Join("|", parameters));
        }

        private static string CalculateChecksum(string data)
        {
            Ensure.Argument.NotNull(data, nameof(data));
            byte[] bytes = Encoding.UTF8.GetBytes(data);
            using (SHA512Managed sha512 = new SHA512Managed())
            {
                StringBuilder hash = new StringBuilder(128);
                foreach (byte b in sha512.ComputeHash(bytes))
                {
                    // SHA-512 yields 64 bytes, each written as two upper-case hex digits, which
                    // gives the 128 characters the builder is sized for.
                    hash.Append(b.ToString("X2"));
                }

                return hash.ToString();
            }
        }
    }
}
