/*
 * Builds one Model_Player for each entry in FunFilterManager.FuncFilters, sorts them into XMP, XDS
 * and CDM collections by a marker inside FuncType, and indexes every one by FuncType in
 * PlayerModels. Each model is created with PlayerModelsResponseCommand. When that command runs
 * with the FuncType of a model that is now checked, all other checked models are cleared, so at
 * most one stays selected, and IsModelSelect is re-raised. SelectPlayerModels is recomputed from
 * the dictionary on every read rather than stored. A second command toggles IsShowDetailInfo.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using ZennoLix.Sign.Manager;
using ZennoLix.Sign.Model;
using ZennoLix.Sign.Model.FunctionFilter;
using System.ComponentModel;
using SignExpress.Utility;

namespace SignExpress.UI.Utility
{
    public class SelectPlayerModelViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Event args are cached so that each notification reuses one instance.
        /// </summary>
        private static readonly PropertyChangedEventArgs _isModelSelectEventArgs = new PropertyChangedEventArgs("IsModelSelect");
        private static readonly PropertyChangedEventArgs _isShowDetailInfoEventArgs = new PropertyChangedEventArgs("IsShowDetailInfo");
        private bool _showDetailInfo;

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, eventArgs);
        } 
    
        public ObservableCollection<Model_Player> XMP_Items { get; set; }
        public ObservableCollection<Model_Player> XDS_Items { get; set; }
        public ObservableCollection<Model_Player> CDM_Items { get; set; }
        public Dictionary<string, Model_Player> PlayerModels { get; set; }
        public RelayCommand PlayerModelsResponseCommand { get; set; }
        public RelayCommand ShowModelDetailInfoCommand { get; set; }            

        public SelectPlayerModelViewModel()
        {
            XMP_Items = new ObservableCollection<Model_Player>();
            XDS_Items = new ObservableCollection<Model_Player>();
            CDM_Items = new ObservableCollection<Model_Player>();
            PlayerModels = new Dictionary<string, Model_Player>();

            PlayerModelsResponseCommand = new RelayCommand(p =>
            {
                execute_PlayerModelsResponseCommand(p);
            });

            ShowModelDetailInfoCommand = new RelayCommand(p =>
            {
                IsShowDetailInfo = 
                    !IsShowDetailInfo;                                                                
            });
                        
            foreach (FuncFilterEntity funcFilterEntity in FunFilterManager.FuncFilters)
            {
                Model_Player model = new Model_Player(funcFilterEntity, PlayerModelsResponseCommand);
                // IndexOf > 0 requires the marker after the first character, so a FuncType
                // starting with "_XMP_" joins no group. A type matching no marker is still added
                // to PlayerModels below.
                if (funcFilterEntity.FuncType.IndexOf("_XMP_") > 0)
                    XMP_Items.Add(model);
                else if (funcFilterEntity.FuncType.IndexOf("_XDS_") > 0)
                    XDS_Items.Add(model);
                else if (funcFilterEntity.FuncType.IndexOf("_CDM_") > 0)
                    CDM_Items.Add(model);
                // Dictionary.Add throws if two filters share a FuncType, which would abort the
                // constructor.
                PlayerModels.Add(funcFilterEntity.FuncType, model);
            }
        }
        
        private void execute_PlayerModelsResponseCommand(object p)
        {
            // The parameter is taken as the clicked model's FuncType. An empty value ends the
            // handler without raising IsModelSelect.
            string fType = p.ToString();

            if (string.IsNullOrEmpty(fType))
                return;

            // Others are cleared only when the clicked model is now checked; unchecking leaves the
            // rest alone. Example: with A checked and B clicked on, A is set false and only B
            // remains.
            if (PlayerModels.ContainsKey(fType) && PlayerModels[fType].IsChecked)
            {
                //---讓Checklist只有一個checked(複選框) -- 
                foreach (Model_Player m in SelectPlayerModels)
                {
                    if (m.ModelFuncType != fType)
                        m.IsChecked = false;
                }
            }
            // Raised for every non-empty parameter so that bindings re-read IsModelSelect after
            // any click.
            OnPropertyChanged(_isModelSelectEventArgs);
        }

        public Model_Player[] SelectPlayerModels
        {
            get
            {
                // Order follows dictionary enumeration, so index 0 means a particular model only
                // when exactly one is checked.
                return PlayerModels.Where(x => x.Value.IsChecked == true)
                    .Select(x => x.Value).ToArray();
            }
        }

        public bool IsModelSelect
        {
            get
            {
                // Each read builds a fresh array through SelectPlayerModels.
                return SelectPlayerModels.Count() > 0;
            }
        }

        public bool IsShowDetailInfo
        {
            get
            {
                return this._showDetailInfo;
            }
            set
            {
                // Notifies only on a real change, so each toggle raises one event.
                if (_showDetailInfo != value)
                {
                    this._showDetailInfo = value;
                    OnPropertyChanged(_isShowDetailInfoEventArgs);
                }
            }
        }
    }
}
