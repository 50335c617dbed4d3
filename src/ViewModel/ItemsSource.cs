using System.Collections.ObjectModel;

namespace Autodesk.Civil.AeccExportToDwgDgn.ViewModel
{
    /// <summary>
    /// One choice of a combo box: the text shown and the value selected.
    /// </summary>
    public class ItemsSourceItem<T>
    {
        public ItemsSourceItem(string displayText, T value)
        {
            DisplayText = displayText;
            Value = value;
        }

        public string DisplayText { get; private set; }
        public T Value { get; private set; }
    }

    /// <summary>
    /// The choices of a combo box, bound with DisplayMemberPath="DisplayText" and
    /// SelectedValuePath="Value".
    /// </summary>
    public class ItemsSource<T> : ObservableCollection<ItemsSourceItem<T>>
    {
        public void Append(string displayText, T value)
        {
            Add(new ItemsSourceItem<T>(displayText, value));
        }
    }

    public class ItemsSourceExportFileType : ItemsSource<ViewModelEnum.ExportFileType>
    {
    }

    public class ItemsSourceXrefOption : ItemsSource<ViewModelEnum.XREFOption>
    {
    }

    public class ItemsSourceDgnVersion : ItemsSource<ViewModelEnum.DgnVersion>
    {
    }

    public class ItemsSourceDgnConversionUnits : ItemsSource<ViewModelEnum.DgnConversionUnits>
    {
    }

    public class ItemsSourceDgnAutoCADColorBook : ItemsSource<ViewModelEnum.AcadColorBookRemapOption>
    {
    }

    public class ItemsSourceDwgVersion : ItemsSource<ViewModelEnum.DwgVersion>
    {
    }

    /// <summary>
    /// The mapping setups: the value of each is the setup's name.
    /// </summary>
    public class ItemsSourceDgnMappingSetup : ItemsSource<string>
    {
        public void Append(string setupName)
        {
            Append(setupName, setupName);
        }
    }
}
