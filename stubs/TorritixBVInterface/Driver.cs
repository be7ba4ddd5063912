// Stand-in for the BIOS measurement driver, a device that can't be had here: the flash is the file named by
// BIOS_FLASH_IMAGE, mapped so that its last byte is at address 0xFFFFFFFF.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Torritix.TrustedDevice.Common.DataObjects;
using Torritix.TrustedDevice.Common.Interfaces;
using Torritix.TrustedDevice.TorritixBVInterface.Interfaces;

namespace Torritix.TrustedDevice.TorritixBVInterface
{
    /// <summary>
    ///     Hashes and reads the flash image file as the driver does the flash.
    /// </summary>
    public class Driver : IDriver
    {
        private FileStream _flash;

        /// <summary>
        ///     Throws Win32Exception(2) when BIOS_FLASH_IMAGE is unset or names no file.
        /// </summary>
        public void Open()
        {
            var path = Environment.GetEnvironmentVariable("BIOS_FLASH_IMAGE");
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                throw new Win32Exception(2);
            }
            _flash = File.OpenRead(path);
        }

        public void Close()
        {
            _flash?.Dispose();
            _flash = null;
        }

        public string GetApiVersion()
        {
            return "1.0";
        }

        public void MeasureBios(ulong biosStartAddress, List<BiosHashRegion> biosHashRegions, string hashType, byte[] modulus,
            byte[] exponent, byte[] additionalAuthData, out uint hashSize, out byte[] rsaEncryptedKeyAndNonce,
            out byte[] biosEncryptedRegions, out byte[] encryptedTag)
        {
            var digests = new List<byte>();
            hashSize = 0;
            foreach (var region in biosHashRegions)
            {
                var data = new byte[region.Size];
                Read(biosStartAddress + region.Offset, data, 0, data.Length);
                using (var hash = IncrementalHash.CreateHash(new HashAlgorithmName(hashType)))
                {
                    hash.AppendData(data);
                    var digest = hash.GetHashAndReset();
                    hashSize = (uint)digest.Length;
                    digests.AddRange(digest);
                }
            }

            var key = RandomNumberGenerator.GetBytes(32);
            var nonce = RandomNumberGenerator.GetBytes(12);
            biosEncryptedRegions = new byte[digests.Count];
            encryptedTag = new byte[16];
            using (var aes = new AesGcm(key, encryptedTag.Length))
            {
                aes.Encrypt(nonce, digests.ToArray(), biosEncryptedRegions, encryptedTag, additionalAuthData);
            }
            using (var rsa = RSA.Create(new RSAParameters { Modulus = modulus, Exponent = exponent }))
            {
                rsaEncryptedKeyAndNonce = rsa.Encrypt(key.Concat(nonce).ToArray(), RSAEncryptionPadding.OaepSHA256);
            }
        }

        public List<MeasureResult> MeasureBiosMultiple(IBiosInformationResponseList biosInfoRspList,
            List<byte[]> additionalAuthDataList, byte[] modulus, byte[] exponent)
        {
            var results = new List<MeasureResult>();
            for (var i = 0; i < biosInfoRspList.ParameterBiosInformation.Count; i++)
            {
                var info = biosInfoRspList.ParameterBiosInformation[i];
                MeasureBios(info.BiosStartAddress, info.BiosHashRegions, info.HashType, modulus, exponent,
                    additionalAuthDataList[i], out var hashSize, out var encryptedKeyAndNonce, out var regionData, out var tag);
                results.Add(new MeasureResult
                {
                    hashSize = hashSize,
                    encryptedKeyAndNonce = encryptedKeyAndNonce,
                    regionData = regionData,
                    tag = tag
                });
            }
            return results;
        }

        public void ReadSpi(uint address, byte[] buffer, int offset, int count)
        {
            Read(address, buffer, offset, count);
        }

        /// <summary>
        ///     Address a is the file's offset a - (2^32 - file length); a read outside the file throws Win32Exception(87).
        /// </summary>
        private void Read(ulong address, byte[] buffer, int offset, int count)
        {
            var position = (long)address - ((1L << 32) - _flash.Length);
            if (position < 0 || position + count > _flash.Length)
            {
                throw new Win32Exception(87);
            }
            _flash.Position = position;
            _flash.ReadExactly(buffer, offset, count);
        }
    }
}
