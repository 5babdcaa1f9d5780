using System;
using System.Collections.Generic;
using System.Linq;
using WelneTro.MessagePackaging;
using Xunit;

namespace Tests.Base
{
    public class MessagePackagerTests
    {
        private const uint Magic = 0xA15B5E79;

        private class Head
        {
            public int BodyLength;
        }

        // Frame: [u32 magic][i32 body length] body [i32 byte sum of head + body]
        private static byte[] Frame(byte[] body, int sumDelta = 0)
        {
            List<byte> frame = new List<byte>();
            frame.AddRange(BitConverter.GetBytes(Magic));
            frame.AddRange(BitConverter.GetBytes(body.Length));
            frame.AddRange(body);
            frame.AddRange(BitConverter.GetBytes(frame.Sum(b => (int)b) + sumDelta));
            return frame.ToArray();
        }

        private static MessagePackager<Head> NewPackager(List<MessagePackagSuceededEventArgs<Head>> succeeded, List<string> failed)
        {
            MessagePackager<Head> packager = new MessagePackager<Head>(8, 4, CheckCodePosition.Tail);
            packager.ProtocolPackaging = "test";
            packager.HeadChecker = head => BitConverter.ToUInt32(head, 0) == Magic ? new Head { BodyLength = BitConverter.ToInt32(head, 4) } : null;
            packager.BodyLengthParser = head => head.BodyLength + 4;
            packager.PackageSucceeded += (s, e) => succeeded.Add(e);
            packager.PackageFailed += (s, e) => failed.Add(e.PackageLog);
            return packager;
        }

        [Fact]
        public void SplitChunksArePutBackIntoWholeFrames()
        {
            var succeeded = new List<MessagePackagSuceededEventArgs<Head>>();
            var failed = new List<string>();
            MessagePackager<Head> packager = NewPackager(succeeded, failed);

            byte[] body1 = { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10 };
            byte[] body2 = { 0xEE, 0xFF };
            byte[] frame1 = Frame(body1);
            byte[] frame2 = Frame(body2);
            byte[] stream = frame1.Concat(frame2).ToArray();

            // Cut inside the head, inside the body, inside the check code, and one chunk holding
            // the end of the first frame and the start of the second.
            foreach (int[] cut in new[] { new[] { 0, 3 }, new[] { 3, 12 }, new[] { 12, 20 }, new[] { 20, 30 }, new[] { 30, stream.Length } })
            {
                packager.PackageMessage(stream.Skip(cut[0]).Take(cut[1] - cut[0]).ToArray());
            }

            Assert.Empty(failed);
            Assert.Equal(2, succeeded.Count);
            Assert.Equal(10, succeeded[0].MessageHead.BodyLength);
            Assert.Equal(body1, succeeded[0].BodyByteArray);
            Assert.Equal(frame1.Skip(frame1.Length - 4), succeeded[0].CheckCodeArray);
            Assert.Equal(frame1, succeeded[0].MessageDataArray);
            Assert.Equal(body2, succeeded[1].BodyByteArray);
            Assert.Equal(frame2, succeeded[1].MessageDataArray);
        }

        [Fact]
        public void BadCheckCodeFailsTheFrameAndTheNextFrameStillPackages()
        {
            var succeeded = new List<MessagePackagSuceededEventArgs<Head>>();
            var failed = new List<string>();
            MessagePackager<Head> packager = NewPackager(succeeded, failed);

            packager.PackageMessage(Frame(new byte[] { 9, 9, 9 }, 1));
            Assert.Empty(succeeded);
            Assert.Single(failed);
            Assert.Contains("校验失败", failed[0]);

            packager.PackageMessage(Frame(new byte[] { 4, 5 }));
            Assert.Single(succeeded);
            Assert.Equal(new byte[] { 4, 5 }, succeeded[0].BodyByteArray);
        }

        [Fact]
        public void BadHeadFailsAndIsNotPassedOn()
        {
            var succeeded = new List<MessagePackagSuceededEventArgs<Head>>();
            var failed = new List<string>();
            MessagePackager<Head> packager = NewPackager(succeeded, failed);

            byte[] frame = Frame(new byte[] { 1 });
            frame[0] ^= 0xFF;
            packager.PackageMessage(frame);

            Assert.Empty(succeeded);
            Assert.Single(failed);
            Assert.Contains("校验消息头失败", failed[0]);
        }
    }
}
