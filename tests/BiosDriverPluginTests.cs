/*
 * Tests the plug-in end to end against the stub driver. Each instance writes 8192 random bytes to
 * a temp flash.bin and points BIOS_FLASH_IMAGE at it, which maps the file to the top 8 KiB below
 * 2^32. Measurement tests decrypt results with the private half of a fresh 2048-bit key and
 * compare them with SHA-256 digests computed straight from those bytes. Other tests check the
 * exceptions thrown and what CaptureImage stores. Dispose clears the variable and deletes the
 * folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Torritix.Client.Framework.Agent;
using Torritix.Client.Framework.Common;
using Torritix.TrustedDevice.Common;
using Torritix.TrustedDevice.Common.DataObjects;
using Torritix.TrustedDevice.Common.Exceptions;
using Torritix.TrustedDevice.TorritixBVInterface;
using Xunit;

namespace Torritix.TrustedDevice.Agent.Plugin.BIOSDriver.Tests
{
    /// <summary>
    ///     Every test that sets BIOS_FLASH_IMAGE stays in this class, as xunit runs classes in parallel.
    /// </summary>
    public class BiosDriverPluginTests : IDisposable
    {
        /// <summary>
        /// This is the address of the file's first byte: 2^32 - 8192 = 4294959104, as the stub ends
        /// the file at 0xFFFFFFFF.
        /// </summary>
        private const ulong FlashStart = (1UL << 32) - 8192;
        /// <summary>
        /// Results don't carry this value, so Decrypt reuses the constant.
        /// </summary>
        private const string AuthData = "extra";

        /// <summary>
        /// xunit builds a new instance per test, so each test gets its own folder, flash bytes, key
        /// and plug-in.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        private readonly byte[] _flash = RandomNumberGenerator.GetBytes(8192);
        private readonly RSA _rsa = RSA.Create(2048);
        private readonly BiosDriverPlugin _plugin = new BiosDriverPlugin(new StandInAgent());

        public BiosDriverPluginTests()
        {
            Directory.CreateDirectory(_folder);
            File.WriteAllBytes(Path.Combine(_folder, "flash.bin"), _flash);
            // The stub driver reads this variable when it opens, so it must be set before any
            // plug-in call.
            Environment.SetEnvironmentVariable("BIOS_FLASH_IMAGE", Path.Combine(_folder, "flash.bin"));
            _plugin.InitializePlugin();
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("BIOS_FLASH_IMAGE", null);
            Directory.Delete(_folder, true);
            _rsa.Dispose();
        }

        [Fact]
        public void GetBiosResults_OneEntry_DecryptsToTheDigestsOfItsRegions()
        {
            // Regions (0,100) and (4096,512) cover file bytes 0–99 and 4096–4607. The plaintext is
            // two 32-byte digests, 64 bytes in all.
            var results = Measure(Entry("bios-0", FlashStart, (0, 100), (4096, 512)));

            var result = Assert.Single(results.ResultsList);
            Assert.Equal("bios-0", result.BiosId);
            Assert.Equal("nonce-1", result.Nonce);
            Assert.Equal(new[] { "serviceTag=TAG1", "hardwareId=HW1" }, result.EndpointIds.Select(e => e.Name + "=" + e.Value));
            Assert.Equal(Digests(FlashStart, (0, 100), (4096, 512)), Decrypt(result));
        }

        [Fact]
        public void GetBiosResults_TwoEntries_EachDecryptsToItsOwnDigests()
        {
            // The second entry starts at file offset 4096, so (16,64) hashes bytes 4112–4175 and
            // (0,8) hashes 4096–4103. Each result must decrypt with its own key, nonce and
            // BiosId-bound auth data.
            var results = Measure(Entry("bios-0", FlashStart, (0, 100)), Entry("bios-1", FlashStart + 4096, (16, 64), (0, 8)));

            Assert.Equal(new[] { "bios-0", "bios-1" }, results.ResultsList.Select(r => r.BiosId));
            Assert.Equal(Digests(FlashStart, (0, 100)), Decrypt(results.ResultsList[0]));
            Assert.Equal(Digests(FlashStart + 4096, (16, 64), (0, 8)), Decrypt(results.ResultsList[1]));
        }

        [Fact]
        public void GetBiosResults_BadInput_ThrowsOutOfThePlugin()
        {
            var request = new BiosInformationResponseList();
            request.ParameterBiosInformation.Add(Entry("bios-0", FlashStart, (0, 100)));
            var pem = _rsa.ExportSubjectPublicKeyInfoPem();

            // Expects a null request and an empty nonce to give ArgumentNullException, and text
            // that isn't a PEM key to give DriverErrorException.
            Assert.Throws<ArgumentNullException>(() => _plugin.GetBiosResults(null, "img", "1.0", "TAG1", "HW1", AuthData, pem, "nonce-1"));
            Assert.Throws<ArgumentNullException>(() => _plugin.GetBiosResults(request, "img", "1.0", "TAG1", "HW1", AuthData, pem, ""));
            Assert.Throws<DriverErrorException>(() => _plugin.GetBiosResults(request, "img", "1.0", "TAG1", "HW1", AuthData, "no key", "nonce-1"));

            // The stub's Open throws Win32Exception(2) for a file that doesn't exist. The test
            // expects it to surface as DriverErrorException with ErrorCode 2.
            Environment.SetEnvironmentVariable("BIOS_FLASH_IMAGE", Path.Combine(_folder, "missing.bin"));
            var missing = Assert.Throws<DriverErrorException>(() => _plugin.GetBiosResults(request, "img", "1.0", "TAG1", "HW1", AuthData, pem, "nonce-1"));
            Assert.Equal(2, missing.ErrorCode);
        }

        [Fact]
        public void CaptureImage_LastPage_StoresItAndTellsTheHandler()
        {
            ImageCapturedArgs told = null;

            // Start 2^32 - 4096 is file offset 4096, so the capture is the last 4096 bytes of the
            // flash.
            var args = _plugin.CaptureImage((1UL << 32) - 4096, new ImageStore(Path.Combine(_folder, "store")), (sender, e) => told = e);

            Assert.Same(args, told);
            Assert.Equal(_flash.Skip(4096), File.ReadAllBytes(args.ImagePath));
            Assert.Equal(args.ImageId + ".SpiImage", Path.GetFileName(args.ImagePath));
            Assert.Equal(Convert.ToHexStringLower(SHA256.HashData(_flash.AsSpan(4096))), args.ImageHash);
            Assert.Equal(4096, args.ImageSize);
        }

        [Fact]
        public void CaptureImage_StartAbove32Bits_ReportsAndReturnsNull()
        {
            // 2^32 is one past the last 32-bit address. The test expects null rather than an
            // exception, and passes no handler.
            Assert.Null(_plugin.CaptureImage(1UL << 32, new ImageStore(Path.Combine(_folder, "store")), null));
        }

        private static BiosInformationResponse Entry(string biosId, ulong start, params (uint Offset, uint Size)[] regions)
        {
            return new BiosInformationResponse
            {
                BiosId = biosId,
                BiosStartAddress = start,
                HashType = "SHA256",
                BiosHashRegions = regions.Select(r => new BiosHashRegion { Offset = r.Offset, Size = r.Size }).ToList()
            };
        }

        private BiosResultsList Measure(params BiosInformationResponse[] entries)
        {
            var request = new BiosInformationResponseList { ParameterBiosInformation = entries.ToList() };
            return _plugin.GetBiosResults(request, "img", "1.0", "TAG1", "HW1", AuthData, _rsa.ExportSubjectPublicKeyInfoPem(), "nonce-1");
        }

        /// <summary>
        /// Converts start to a file offset and joins each region's SHA-256 in order. For example,
        /// FlashStart + 4096 with (16,64) hashes bytes 4112–4175.
        /// </summary>
        private byte[] Digests(ulong start, params (uint Offset, uint Size)[] regions)
        {
            var fileOffset = (int)(start - FlashStart);
            return regions.SelectMany(r => SHA256.HashData(_flash.AsSpan(fileOffset + (int)r.Offset, (int)r.Size))).ToArray();
        }

        /// <summary>
        ///     Decrypts a result with the private key and the auth data rebuilt from its fields.
        /// </summary>
        private byte[] Decrypt(BiosResults result)
        {
            // The first 32 bytes are the AES key and the remaining 12 the GCM nonce, matching the
            // stub driver's key followed by nonce.
            var keyAndNonce = _rsa.Decrypt(Convert.FromBase64String(result.RsaEncryptedKey), RSAEncryptionPadding.OaepSHA256);
            // Rebuilds the auth data in the plug-in's field order. Any mismatched field makes
            // Decrypt throw a CryptographicException instead of returning data.
            var authData = new BiosAbstractLayer(new LogHelper("TEST")).GetPopulatedAdditionAuthData(result.ImageId,
                result.BiosVersion, result.EndpointIds[0].Value, result.EndpointIds[1].Value, result.ApiVersion, AuthData,
                result.PublicKeyHash, result.TimeStamp, result.BiosId);
            var data = Convert.FromBase64String(result.EncryptedBiosData);
            var plain = new byte[data.Length];
            // The tag size 16 must match the 16-byte tag the stub driver writes.
            using (var aes = new AesGcm(keyAndNonce.AsSpan(0, 32), 16))
            {
                aes.Decrypt(keyAndNonce.AsSpan(32), data, Convert.FromBase64String(result.EncryptedTagData), plain, authData);
            }
            return plain;
        }
    }
}
