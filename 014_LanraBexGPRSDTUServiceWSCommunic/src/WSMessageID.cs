/*
 * Message ID constants: requests 1 to 6, plus matching responses formed by OR-ing RESPONSE_HEAD,
 * so response 2 is 65536 | 2 = 65538 (0x10002). Each parser class returns one of these values from
 * ParsingMsgIDs.
 */
namespace LanraBex.GPRSDTUService.WSCommunication
{
    public class WSMessageID
    {
        public const int REQUEST_HEAD = 0;
        public const int RESPONSE_HEAD = 65536;
        public const int WSM_0x00000001 = 1;
        public const int WSM_0x00001001 = RESPONSE_HEAD | WSM_0x00000001;
        public const int WSM_0x00000002 = 2;
        public const int WSM_0x00001002 = RESPONSE_HEAD | WSM_0x00000002;
        public const int WSM_0x00000003 = 3;
        public const int WSM_0x00001003 = RESPONSE_HEAD | WSM_0x00000003;
        public const int WSM_0x00000004 = 4;
        public const int WSM_0x00001004 = RESPONSE_HEAD | WSM_0x00000004;
        public const int WSM_0x00000005 = 5;
        public const int WSM_0x00001005 = RESPONSE_HEAD | WSM_0x00000005;
        public const int WSM_0x00000006 = 6;
        public const int WSM_0x00001006 = RESPONSE_HEAD | WSM_0x00000006;
    }
}
