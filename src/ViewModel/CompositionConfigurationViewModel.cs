using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using DuoSerialKeyboardEmulator.Model;
using DuoSerialKeyboardEmulator.Helpers;
using DuoSerialKeyboardEmulator.Data;

namespace DuoSerialKeyboardEmulator.ViewModel
{
    /// <summary>
    /// Edits the active ruleset as descriptive text, with a preview of what it types for a sample
    /// measure. Saving goes through DataHandler.
    /// </summary>
    public class CompositionConfigurationViewModel : INotifyPropertyChanged
    {
        #region Fields

        private DataHandler dataHandler;
        private KeyboardComposer keyboardComposer;
        private TestMeasure sampleMeasure;
        private int rulesetId;
        private string rulesetName;
        private string rulesetText;
        private CompositionTerminator selectedTerminator;

        #endregion

        #region Events

        /// <summary>
        /// Delegate for the Close event.
        /// </summary>
        /// <param name="sender"></param>
        public delegate void CloseHandler(object sender);

        /// <summary>
        /// Requests that the configuration be closed.
        /// </summary>
        public event CloseHandler Close;

        protected virtual void OnClose()
        {
            Close?.Invoke(this);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Set or get the name of the edited ruleset.
        /// </summary>
        public string RulesetName
        {
            get { return rulesetName; }
            set
            {
                rulesetName = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Set or get the descriptive text of the edited ruleset.
        /// </summary>
        public string RulesetText
        {
            get { return rulesetText; }
            set
            {
                rulesetText = value;
                OnPropertyChanged();
                OnPropertyChanged("Preview");
            }
        }

        /// <summary>
        /// Get the terminators, each with its description.
        /// </summary>
        public Dictionary<CompositionTerminator, string> TerminatorList
        {
            get { return Enum.GetValues(typeof(CompositionTerminator)).Cast<CompositionTerminator>().ToDictionary(aTerminator => aTerminator, aTerminator => aTerminator.GetElementCode().Description); }
        }

        /// <summary>
        /// Set or get the terminator of the edited ruleset.
        /// </summary>
        public CompositionTerminator SelectedTerminator
        {
            get { return selectedTerminator; }
            set
            {
                selectedTerminator = value;
                OnPropertyChanged();
                OnPropertyChanged("Preview");
            }
        }

        /// <summary>
        /// Get the tags that can be added to the text, "#" written as characteristics 1 and 2.
        /// </summary>
        public List<string> TagList { get; private set; }

        /// <summary>
        /// Get what the edited text and terminator type for the sample measure.
        /// </summary>
        public string Preview
        {
            get
            {
                CompositionRuleset previewRuleset = new CompositionRuleset();
                previewRuleset.ParseRuleset(RulesetText);
                previewRuleset.Terminator = SelectedTerminator;
                return keyboardComposer.Compose(sampleMeasure, previewRuleset);
            }
        }

        public DelegateCommand AddTagCommand { get; set; }

        public DelegateCommand SaveCommand { get; set; }

        public DelegateCommand CloseCommand { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Create a new ViewModel
        /// </summary>
        /// <param name="aDataHandler">DataHandler instance to use.</param>
        /// <param name="aComposer">KeyboardComposer instance to use.</param>
        public CompositionConfigurationViewModel(DataHandler aDataHandler, KeyboardComposer aComposer)
        {
            dataHandler = aDataHandler;
            keyboardComposer = aComposer;

            // The sample needs the outcome table that only the string constructor builds.
            sampleMeasure = new TestMeasure(string.Empty);
            sampleMeasure.SetDefault("Test");

            // The text stays empty until ReloadRuleset, so the preview can always be composed.
            rulesetId = -1;
            rulesetText = string.Empty;

            // A tag without "#" gives the same text for both numbers and is listed once.
            TagList = new List<string>();
            foreach (Enum tag in Enum.GetValues(typeof(CompositionElement)).Cast<Enum>().Concat(Enum.GetValues(typeof(CompositionConstant)).Cast<Enum>()))
            {
                TagList.AddUniqueIfNotEmpty(tag.GetElementCode().Description.Replace("#", "1"));
                TagList.AddUniqueIfNotEmpty(tag.GetElementCode().Description.Replace("#", "2"));
            }

            // Create commands.
            AddTagCommand = new DelegateCommand(addTag);
            SaveCommand = new DelegateCommand(save);
            CloseCommand = new DelegateCommand(close);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Loads the active ruleset for editing.
        /// </summary>
        public void ReloadRuleset()
        {
            CompositionRuleset ruleset = dataHandler.ActiveRuleset;
            rulesetId = ruleset.Id;
            RulesetName = ruleset.Name;
            RulesetText = ruleset.GetDescriptiveRuleset();
            SelectedTerminator = ruleset.Terminator;
        }

        #endregion

        #region Command Actions

        /// <summary>
        /// Appends the tag passed as parameter to the text.
        /// </summary>
        private void addTag(object param)
        {
            RulesetText += param as string;
        }

        private void save(object param)
        {
            dataHandler.SaveRuleset(rulesetId, RulesetName, RulesetText, SelectedTerminator);
        }

        private void close(object param)
        {
            OnClose();
        }

        #endregion

        #region INotifyPropertyChanged Members

        /// <summary>
        /// Property changed event to listen for.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// OnPropertyChanged event to trigger the PropertyChanged event.
        /// </summary>
        /// <param name="propertyName">Name of the modified property.</param>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
