using System.Drawing;

namespace App.Resources
{
    /// <summary>
    /// 이미지 리소스. PT1은 TImage가 스팟 위치에 그리는 핀 아이콘 (지금은 투명한 빈 아이콘)
    /// </summary>
    public static class ImageResources
    {
        public static readonly Icon PT1 = new Icon(typeof(ImageResources).Assembly.GetManifestResourceStream("TaskReport.Resources.PT1.ico"));
    }
}
