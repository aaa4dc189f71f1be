using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Media.Imaging;

namespace TaskReport
{
    /// <summary>
    /// 썸네일 목록의 한 항목. 목록이 바인딩하므로 값이 바뀌면 PropertyChanged로 알리고,
    /// IsSelected가 바뀌면 SelectionChanged로 선택 번호를 다시 매기게 한다.
    /// </summary>
    public class ThumbnailItem : INotifyPropertyChanged
    {
        private string filePath;
        private string fileName;
        private BitmapImage thumbnail;
        private bool isSelected;
        private int number;
        private bool isRectangle;

        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler SelectionChanged;

        public string FilePath { get => filePath; set => SetField(ref filePath, value); }
        public string FileName { get => fileName; set => SetField(ref fileName, value); }
        public BitmapImage Thumbnail { get => thumbnail; set => SetField(ref thumbnail, value); }
        public int Number { get => number; set => SetField(ref number, value); }
        public bool IsRectangle { get => isRectangle; set => SetField(ref isRectangle, value); }

        public bool IsSelected
        {
            get => isSelected;
            set
            {
                if (SetField(ref isSelected, value))
                    SelectionChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        private bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            return true;
        }
    }
}
