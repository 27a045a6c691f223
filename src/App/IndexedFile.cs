namespace App
{
    /// <summary>
    /// 식별자와 마지막 수정 시간을 담는 데이터 클래스입니다.
    /// </summary>
    public class IndexedFile
    {
        /// <summary>
        /// 항목의 고유 ID를 가져오거나 설정합니다.
        /// </summary>
        public long Id { get; set; }
        /// <summary>
        /// 항목의 마지막 수정 시간을 문자열로 가져오거나 설정합니다.
        /// </summary>
        public string LastWriteTime { get; set; } = string.Empty;
    }
}
