/*
 * A popup that plays consecutive npcDialog entries of the dialog sequence, typing each line out
 * over time. Once resources load it starts showing, and when the show completes it reads the entry
 * at DialogManager.ActiveDialogEvent. The dialog button either finishes the typing or advances the
 * shared index to the next entry. The first entry that is not npcDialog, or the end of the
 * sequence, clears the show flags. OnCloseAnimationComplete then unblocks input, destroys the
 * popup and hands the current index back to DialogManager, which acts on that non-dialog entry.
 */
using SyneMex.AnimationManagement;
using SyneMex.Events;
using SyneMex.ServerComs.Models;
using CYNOVIA.Audio;
using CYNOVIA.Models;
using CYNOVIA.PopupManagement;
using CYNOVIA.UI.Dashboard;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace CYNOVIA.UI
{
    public class DialogPopup : Popup
    {
        private const string AP_LEFT_SPEAKER = "bSpeaker1";
        private const string AP_RIGHT_SPEAKER = "bSpeaker2";
        private const string AP_TEXT = "bText";

        [SerializeField]
        protected Animator _dialogAnimator;
        [SerializeField]
        protected Image _leftCharacterImage;
        [SerializeField]
        protected Image _rightCharacterImage;
        [SerializeField]
        protected TextMeshProUGUI _dialogText;
        /// <summary>
        /// With 0, the timer never reveals any characters, so a non-empty line completes only
        /// through the button.
        /// </summary>
        [SerializeField]
        protected float _charactersPerSecond;

        protected AnimatorManager _dialogAnimatorManager;
        protected DialogEventDataModel _currentLine;

        protected float _lineTimer;
        protected bool _lineComplete;

        protected bool _buttonEnabled;

        protected override void PopupAwake()
        {
            _dialogAnimatorManager = new AnimatorManager(_dialogAnimator);
        }

        protected override void OnResourcesLoaded()
        {
            _dialogText.SetText(string.Empty);
            _dialogAnimatorManager.SetParameter("bShow", true);
            _dialogAnimatorManager.SetParameter(AP_TEXT, true);
        }

        public override void OnPopupShowComplete()
        {
            EventManager.TriggerEvent("delayedLetterbox", false);
            ShowDialogLine();
        }

        protected void ShowDialogLine()
        {
            if (DialogManager.ActiveDialogEvent < QuestCompleteModel.Instance.dialogEventSequence.Length)
            {
                _currentLine = QuestCompleteModel.Instance.dialogEventSequence[DialogManager.ActiveDialogEvent];

                switch (_currentLine.type)
                {
                    case ("npcDialog"):
                        _buttonEnabled = true;

                        // Only the named side changes. An imagePosition other than "right" or
                        // "left" leaves both speaker flags and images as they were.
                        if (_currentLine.imagePosition == "right")
                        {
                            _dialogAnimatorManager.SetParameter(AP_RIGHT_SPEAKER, true);
                            _dialogAnimatorManager.SetParameter(AP_LEFT_SPEAKER, false);

                            _rightCharacterImage.sprite = _resourceManager.LoadSprite("commondialog", _currentLine.image);
                        }
                        else if (_currentLine.imagePosition == "left")
                        {
                            _dialogAnimatorManager.SetParameter(AP_RIGHT_SPEAKER, false);
                            _dialogAnimatorManager.SetParameter(AP_LEFT_SPEAKER, true);

                            _leftCharacterImage.sprite = _resourceManager.LoadSprite("commondialog", _currentLine.image);
                        }

                        _dialogText.SetText(_currentLine.messageText);
                        // The whole line is set but hidden; ManagedUpdate reveals it over time.
                        _dialogText.maxVisibleCharacters = 0;

                        PlayDialogAudioLoop(_currentLine.image);

                        _lineTimer = 0.0f;
                        _lineComplete = false;
                        // Update runs only while a line is typing, and CompleteLine turns it off.
                        EnableUpdate();

                        break;

                    default:
                        _buttonEnabled = false;
                        EndDialog();

                        break;
                }
            }
            else
            {
                _buttonEnabled = false;
                EndDialog();
            }
        }

        /// <summary>
        /// Example: at 20 characters per second, after 0.26 s RoundToInt(5.2) shows 5 characters. A
        /// 40-character line completes once the rounded count reaches 40, at about 2 s. With null
        /// messageText the timer keeps running and the line never completes by itself.
        /// </summary>
        public override void ManagedUpdate()
        {
            if (!_lineComplete)
            {
                _lineTimer += Time.deltaTime;

                if (_currentLine.messageText != null)
                {
                    int visibleCharacters = Mathf.RoundToInt(_charactersPerSecond * _lineTimer);
                    if (visibleCharacters >= _currentLine.messageText.Length)
                    {
                        CompleteLine();
                    }
                    else
                    {
                        if (_dialogText != null)
                        {
                            _dialogText.maxVisibleCharacters = visibleCharacters;
                        }
                    }
                }
            }
        }

        protected void CompleteLine()
        {
            _dialogText.maxVisibleCharacters = _currentLine.messageText.Length;

            _lineComplete = true;
            DisableUpdate();
        }

        /// <summary>
        /// Ignored unless the current entry is npcDialog. A press while the line is typing shows
        /// the whole line. A press after that advances DialogManager's shared index and shows the
        /// next entry. The click sound plays only for presses that are not ignored.
        /// </summary>
        public void OnDialogButtonPressed()
        {
            if (!_buttonEnabled)
            {
                return;
            }

            if (_lineComplete)
            {
                DialogManager.ActiveDialogEvent++;
                ShowDialogLine();
            }
            else
            {
                CompleteLine();
            }

            SoundManager.PlayFromSoundBank("buttonclick");
        }

        private void PlayDialogAudioLoop(string npcName)
        {
        }

        /// <summary>
        /// Only animator flags change here; the popup object remains until OnCloseAnimationComplete
        /// destroys it.
        /// </summary>
        protected void EndDialog()
        {
            _dialogAnimatorManager.SetParameter("bShow", false);

            _dialogAnimatorManager.SetParameter(AP_LEFT_SPEAKER, false);
            _dialogAnimatorManager.SetParameter(AP_RIGHT_SPEAKER, false);
            _dialogAnimatorManager.SetParameter(AP_TEXT, false);
        }

        /// <summary>
        /// Input is unblocked first, then Unity destroys the object at the end of the frame.
        /// Meanwhile the manager acts on the entry at the current index, which is the one that
        /// ended the dialog.
        /// </summary>
        public void OnCloseAnimationComplete()
        {
            EventManager.TriggerEvent("dashboardBlockInput", false);
            DestroyAndCleanUp();
            DialogManager.ActivateDialogEvent();
        }

        private void DestroyAndCleanUp()
        {
            Destroy(gameObject);
        }
    }
}
