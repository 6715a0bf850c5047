using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Utils
{
    /// <summary>
    /// This machine's licence: a licence key (a JWT issued by the licensing server) kept in a file,
    /// whose signature and activation for this machine are asked of the <see cref="LicensingClient"/>.
    /// The state is cached, because the backend's gate reads it on every request; it is worked out
    /// again when the licence file changes, when it is saved or cleared, and when an active licence
    /// reaches its expiry.
    /// Writes nothing to stdout: the backend's stdout is its JSON channel.
    /// </summary>
    public class LicenceService : ILicenceService
    {
        private const string LicenceFileName = "licence.dat";

        private readonly LicensingClient m_LicensingClient;
        private readonly string m_LicenceFilePath;
        private readonly object m_Lock = new object();

        private string? m_MachineId;
        private LicenceInfo? m_CachedInfo;
        private FileStamp m_CachedStamp;

        /// <param name="licensingClient">Asked about signatures and activations.</param>
        /// <param name="licenceFilePath">
        /// The licence file; empty means the default location,
        /// $PGCOMPARE_DATA_FOLDER/licence.dat, otherwise %APPDATA%/PrivoTro/licence.dat.
        /// </param>
        public LicenceService(LicensingClient licensingClient, string licenceFilePath)
        {
            m_LicensingClient = licensingClient ?? throw new ArgumentNullException(nameof(licensingClient));
            m_LicenceFilePath = string.IsNullOrWhiteSpace(licenceFilePath)
                ? DefaultLicenceFilePath()
                : licenceFilePath;
        }

        public LicenceInfo GetLicenceInfo()
        {
            lock (m_Lock)
            {
                var stamp = FileStamp.Of(m_LicenceFilePath);
                if (m_CachedInfo != null && stamp.Equals(m_CachedStamp) &&
                    (!m_CachedInfo.LicenceActive || DateTime.UtcNow < m_CachedInfo.LicenceExpiry))
                {
                    return m_CachedInfo;
                }

                m_CachedInfo = ReadLicenceInfo();
                m_CachedStamp = stamp;
                return m_CachedInfo;
            }
        }

        public void Save(string licenceJwt)
        {
            lock (m_Lock)
            {
                var directory = Path.GetDirectoryName(m_LicenceFilePath);
                if (!string.IsNullOrEmpty(directory))
                {
                    Directory.CreateDirectory(directory);
                }

                File.WriteAllText(m_LicenceFilePath, (licenceJwt ?? string.Empty).Trim());
                m_CachedInfo = null;
            }
        }

        public void Clear()
        {
            lock (m_Lock)
            {
                if (File.Exists(m_LicenceFilePath))
                {
                    File.Delete(m_LicenceFilePath);
                }

                m_CachedInfo = null;
            }
        }

        /// <summary>
        /// Development licences are issued by the licensing server, like any other licence key:
        /// none is made or stored here, so this makes no licence active. It only drops the cached
        /// state, so that the next read asks the licensing server again.
        /// </summary>
        public void SetDevLicence()
        {
            lock (m_Lock)
            {
                m_CachedInfo = null;
            }
        }

        public bool VerifySignature(string licenceJwt)
        {
            if (string.IsNullOrWhiteSpace(licenceJwt))
            {
                return false;
            }

            return m_LicensingClient.VerifySignature(licenceJwt.Trim());
        }

        public bool VerifyMachineIdentifier(string licenceJwt)
        {
            if (string.IsNullOrWhiteSpace(licenceJwt))
            {
                return false;
            }

            var activation = m_LicensingClient.CheckActivation(licenceJwt.Trim(), MachineId);
            return activation != null && activation.LicenceActive;
        }

        private string MachineId => m_MachineId ??= ComputeMachineId();

        private LicenceInfo ReadLicenceInfo()
        {
            var info = new LicenceInfo
            {
                LicenceActive = false,
                Tier = LicenceTier.Free,
                MachineId = MachineId
            };

            string licenceJwt;
            try
            {
                licenceJwt = File.Exists(m_LicenceFilePath) ? File.ReadAllText(m_LicenceFilePath).Trim() : string.Empty;
            }
            catch (Exception exc) when (exc is IOException || exc is UnauthorizedAccessException)
            {
                info.Status = "Licence inactive: the licence file could not be read (" + exc.Message + ")";
                return info;
            }

            if (licenceJwt.Length == 0)
            {
                info.Status = "Licence inactive: no licence key has been saved";
                return info;
            }

            LicenceInfo? activation;
            try
            {
                if (!m_LicensingClient.VerifySignature(licenceJwt))
                {
                    info.Status = "Licence inactive: the licence key's signature is not valid";
                    return info;
                }

                activation = m_LicensingClient.CheckActivation(licenceJwt, MachineId);
            }
            catch (Exception exc)
            {
                info.Status = "Licence inactive: the licensing server could not be asked (" + exc.Message + ")";
                return info;
            }

            if (activation == null || !activation.LicenceActive)
            {
                info.Status = string.IsNullOrWhiteSpace(activation?.Status)
                    ? "Licence inactive: the licensing server refused the activation"
                    : activation.Status;
                return info;
            }

            var now = DateTime.UtcNow;
            if (activation.LicenceExpiry <= now)
            {
                info.LicenceType = activation.LicenceType;
                info.UserEmail = activation.UserEmail;
                info.LicenceExpiry = activation.LicenceExpiry;
                info.LicenceDaysRemaining = DaysRemaining(activation.LicenceExpiry, now);
                info.Status = "Licence inactive: the licence expired on " + activation.LicenceExpiry.ToString("yyyy-MM-dd");
                return info;
            }

            info.LicenceActive = true;
            info.Tier = activation.Tier;
            info.LicenceType = activation.LicenceType;
            info.UserEmail = activation.UserEmail;
            info.LicenceJwt = licenceJwt;
            info.LicenceExpiry = activation.LicenceExpiry;
            info.LicenceDaysRemaining = DaysRemaining(activation.LicenceExpiry, now);
            info.Status = string.IsNullOrWhiteSpace(activation.Status) ? "active" : activation.Status;
            return info;
        }

        private static int DaysRemaining(DateTime expiry, DateTime now)
        {
            return (expiry.Date - now.Date).Days;
        }

        private static string DefaultLicenceFilePath()
        {
            var dataFolder = Environment.GetEnvironmentVariable("PGCOMPARE_DATA_FOLDER");
            if (string.IsNullOrWhiteSpace(dataFolder))
            {
                dataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "PrivoTro");
            }

            return Path.Combine(dataFolder, LicenceFileName);
        }

        /// <summary>
        /// A stable identifier for this machine: the SHA-256 (first 16 bytes, hex) of the OS machine id
        /// (/etc/machine-id or /var/lib/dbus/machine-id) or, where there is none, of the machine name.
        /// </summary>
        private static string ComputeMachineId()
        {
            string source = string.Empty;
            foreach (var path in new[] { "/etc/machine-id", "/var/lib/dbus/machine-id" })
            {
                try
                {
                    if (File.Exists(path))
                    {
                        source = File.ReadAllText(path).Trim();
                    }
                }
                catch (Exception exc) when (exc is IOException || exc is UnauthorizedAccessException)
                {
                    source = string.Empty;
                }

                if (source.Length > 0)
                {
                    break;
                }
            }

            if (source.Length == 0)
            {
                source = Environment.MachineName;
            }

            var hash = SHA256.HashData(Encoding.UTF8.GetBytes(source));
            return Convert.ToHexString(hash, 0, 16).ToLowerInvariant();
        }

        private readonly record struct FileStamp(bool Exists, DateTime LastWriteUtc, long Length)
        {
            public static FileStamp Of(string path)
            {
                try
                {
                    var file = new FileInfo(path);
                    return file.Exists
                        ? new FileStamp(true, file.LastWriteTimeUtc, file.Length)
                        : new FileStamp(false, DateTime.MinValue, 0);
                }
                catch (Exception exc) when (exc is IOException || exc is UnauthorizedAccessException)
                {
                    return new FileStamp(false, DateTime.MinValue, -1);
                }
            }
        }
    }
}
