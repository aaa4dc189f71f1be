using System.ComponentModel;

namespace TaskReport
{
    /// <summary>
    /// 메인 화면의 DataContext: 보고서 칸의 점검자와 점검 회사
    /// </summary>
    public class MainViewModel : INotifyPropertyChanged
    {
        private string userName;
        private string userCompany;

        public event PropertyChangedEventHandler PropertyChanged;

        public string UserName
        {
            get => userName;
            set { userName = value; OnPropertyChanged(nameof(UserName)); }
        }

        public string UserCompany
        {
            get => userCompany;
            set { userCompany = value; OnPropertyChanged(nameof(UserCompany)); }
        }

        /// <summary>
        /// 설정의 작성자와 작성 회사로 채운다.
        /// </summary>
        public void SyncFromConfig()
        {
            UserName = VGlobal.tCFG.UserName;
            UserCompany = VGlobal.tCFG.UserCompanyName;
        }

        /// <summary>
        /// 보고서가 저장된 영상이면 그 보고서의 값을 보이고, 아니면 지금 값을 그대로 둔다.
        /// </summary>
        public void SyncFromImage(TImage image)
        {
            if (image == null || image.TReport == null || !image.IsTReport) return;

            // 파일 설명에는 점검자와 점검 회사가 없어 다시 연 보고서에서는 null: 그때는 지금 값을 둔다
            UserName = image.TReport.UserName ?? UserName;
            UserCompany = image.TReport.UserCompany ?? UserCompany;
        }

        private void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
