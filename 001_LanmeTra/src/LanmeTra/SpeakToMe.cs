/*
 * Speaks text through an Android TextToSpeech engine that is created on the first Speak and
 * reports readiness later through OnInit. Text that arrives before then is held, and only the
 * newest such text is spoken once OnInit succeeds. UnInit shuts the engine down, so the next Speak
 * builds a new one and waits again.
 */
using Android.Speech.Tts;
using System.Collections.Generic;
using LanraVia;
using System;
using Android.Runtime;

namespace LanmeTra {
    public class SpeakToMe : Java.Lang.Object, TextToSpeech.IOnInitListener {
        TextToSpeech _speaker;
        string _lastText;
        string _pendingText;
        bool _ready;
        Dictionary<string, string> _parameters;

        public void Speak(string text, ref bool sayitnow) {
            if (string.IsNullOrWhiteSpace(text)) return;
            // Init runs on every call. Because | binds tighter than &&, text is spoken when it
            // differs from _lastText or when sayitnow is true; for example, "Turn left" sent twice
            // with sayitnow false is spoken once.
            if (Init() && _lastText != text | sayitnow) {
                if (!_ready) {
                    // The engine is still starting; OnInit speaks the newest pending text.
                    _pendingText = text;
                    sayitnow = false;
                    return;
                }
                _speaker.Speak(text, QueueMode.Flush, _parameters);
                _lastText = text;
                sayitnow = false;
            }
        }
        internal bool Init() {
            if (_speaker == null) {
                try {
                    _speaker = new TextToSpeech(App.Context, this);
                    _parameters = new Dictionary<string, string>();
                }
                catch (Exception e) {
                    HelperExceptions.ExeptionMessage(e, true);
                }
            }
            return _speaker != null;
        }
        internal void UnInit() {
            if (_speaker != null) {
                _speaker.Shutdown();
                _speaker = null;
                _ready = false;
            }
        }

        #region OnInit
        public void OnInit(OperationResult status) {
            // A failed start leaves _ready false, so later texts keep replacing the pending one. A
            // callback that arrives after UnInit finds _speaker null and is ignored.
            if (status != OperationResult.Success || _speaker == null) return;
            _ready = true;
            if (_pendingText != null) {
                _speaker.Speak(_pendingText, QueueMode.Flush, _parameters);
                _lastText = _pendingText;
                _pendingText = null;
            }
        }

        #endregion
    }
}
