/*
 * Maps a certificate as the controller describes it: version number, serial, issuer, validity
 * bounds, subject and public key, plus the certificate itself in a plain field and a PEM field.
 */
using System.Runtime.Serialization;

namespace Shared.Client.Logic.Components.Controller.Contracts
{
    [DataContract]
    public class CertificateContract
    {
        [DataMember(Name = "version")]
        public int Version { get; set; }

        [DataMember(Name = "serial")]
        public string Serial { get; set; }

        [DataMember(Name = "issuer")]
        public string Issuer { get; set; }

        /// <summary>
        /// Both validity bounds stay strings as received; nothing in this type parses or compares
        /// them as dates.
        /// </summary>
        [DataMember(Name = "validFrom")]
        public string ValidFrom { get; set; }

        [DataMember(Name = "validTo")]
        public string ValidTo { get; set; }

        [DataMember(Name = "subject")]
        public string Subject { get; set; }

        [DataMember(Name = "subjectPublicKey")]
        public string SubjectPublicKey { get; set; }

        [DataMember(Name = "certificate")]
        public string Certificate { get; set; }

        [DataMember(Name = "certificatePem")]
        public string CertificatePem { get; set; }

        /// <summary>
        /// Writes every field, including the full certificate and PEM text, into one string, so the
        /// result can be long.
        /// </summary>
        public override string ToString()
        {
            return $"Version: {Version}, Serial: {Serial}, Issuer: {Issuer}, ValidFrom: {ValidFrom}, ValidTo: {ValidTo}, Subject: {Subject}, SubjectPublicKey: {SubjectPublicKey}, Certificate: {Certificate}, CertificatePem: {CertificatePem}";
        }
    }
}
