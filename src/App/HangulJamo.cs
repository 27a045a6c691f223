namespace App
{
    using System.Text;

    public static class HangulJamo
    {
        // 유니코드 초성(Jamo) 19개 배열 변환 테이블 (자음만)
        private static readonly char[] initialConsonants = new char[] {
            'ㄱ','ㄲ','ㄴ','ㄷ','ㄸ','ㄹ','ㅁ','ㅂ','ㅃ',
            'ㅅ','ㅆ','ㅇ','ㅈ','ㅉ','ㅊ','ㅋ','ㅌ','ㅍ','ㅎ'
        };

        /// <summary>
        /// 한글 완성형 음절을 초성으로 바꾸고 다른 문자는 그대로 둡니다.
        /// 예: "빨리" -> "ㅃㄹ"
        /// </summary>
        public static string DecomposeHangul(string text)
        {
            if (string.IsNullOrEmpty(text)) return string.Empty;

            StringBuilder resultSb = new StringBuilder(text.Length);

            foreach (char c in text)
            {
                // 한글 완성형 (U+AC00 ~ U+D7A3)
                if (c >= 0xAC00 && c <= 0xD7A3)
                {
                    // 한글 음절 분해 (Hangul Decomposition)
                    int initialIndex = (c - 0xAC00) / (21 * 28);
                    // (c - 0xAC00) / 588 is always 0 to 18 over this range, so the index stays
                    // inside the 19-entry table, whose order must follow Unicode's
                    // initial-consonant order. Example: '빨' is U+BE68, and 4712 / 588 = 8, giving
                    // 'ㅃ'.
                    _ = resultSb.Append(initialConsonants[initialIndex]);
                }
                else
                {
                    // 다른 문자는 그대로 보존
                    _ = resultSb.Append(c);
                }
            }

            return resultSb.ToString();
        }

        /// <summary>
        /// 문자열이 완성되지 않은 한글 자모만으로 구성되어 있는지 검사합니다.
        /// (예: "ㄱㅎㄸ", "ㅏㅣ")
        /// </summary>
        public static bool IsJamoOnly(string text)
        {
            if (string.IsNullOrWhiteSpace(text)) return false;

            foreach (char c in text)
            {
                // 한글 호환 자모 유니코드 대역 (0x3131 ~ 0x318E)
                if (c < 0x3131 || c > 0x318E)
                {
                    // The range includes vowels and archaic jamo, so "ㅏㅣ" passes. A space or any
                    // other character makes the result false.
                    return false; // 한글 자모 범위가 아닌 문자가 하나라도 섞여있으면 false
                }
            }
            return true; // 모두 한글 자모로만 구성됨
        }
    }
}
