/*
 * Checks BlobHelper's round trip: a blob created with a key opens only with that same key, a blob
 * created with a date a year in the past throws DataExpiredException, and ValidateKey accepts or
 * rejects each key in the theory rows.
 */
using System;
using Torritix.Obviria.FrameworkCore;
using Xunit;

namespace Torritix.Obviria.FrameworkCore.Tests
{
    public class BlobHelperTests
    {
        [Fact]
        public void BlobOpensOnlyWithItsKeyAndUntilItExpires()
        {
            string blob = BlobHelper.CreateBlob("bios-Pa55", "Secret1");
            Assert.Equal("bios-Pa55", BlobHelper.ConvertBlob(blob, "Secret1"));
            Assert.Throws<DataMisMatchException>(() => BlobHelper.ConvertBlob(blob, "Secret2"));

            string old = BlobHelper.CreateBlob("bios-Pa55", "Secret1", DateTime.UtcNow.AddYears(-1));
            Assert.Throws<DataExpiredException>(() => BlobHelper.ConvertBlob(old, "Secret1"));
        }

        /// <summary>
        /// Only Secret1 is valid: Sec1 has four characters, secret1 differs from it only by the
        /// capital, and Secret one has a space and no digit.
        /// </summary>
        [Theory]
        [InlineData("Secret1", true)]
        [InlineData("Sec1", false)]
        [InlineData("secret1", false)]
        [InlineData("Secret one", false)]
        public void KeyNeedsSixCharactersOfEachKind(string key, bool valid)
        {
            Assert.Equal(valid, BlobHelper.ValidateKey(key, out _));
        }
    }
}
