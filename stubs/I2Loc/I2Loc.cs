// Stand-in for I2 Localization (I2.Loc): a small replacement written from the game's callers; not the library's code.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace I2.Loc
{
    /// <summary>
    /// Called when the texts must be localised again (the language changed).
    /// </summary>
    public delegate void OnLocalizeCallback();

    /// <summary>
    /// Looks terms up in the language source shipped with the game data, Resources/I2Languages.json:
    /// { "Languages": ["English", ...], "Terms": { "Term/Name": ["English text", ...], ... } }.
    /// A term the source does not hold translates to the term itself.
    /// </summary>
    public static class LocalizationManager
    {
        /// <summary>The language source file, relative to the application's directory.</summary>
        public const string SourceFileName = "I2Languages.json";

        private static bool s_initialised;
        private static readonly List<string> s_languages = new List<string>();
        private static readonly Dictionary<string, string[]> s_terms = new Dictionary<string, string[]>();
        private static string s_currentLanguage = "English";

        /// <summary>
        /// Raised when the current language changes, so localised texts refresh.
        /// </summary>
        public static event OnLocalizeCallback OnLocalizeEvent;

        /// <summary>
        /// The language terms are translated into; "English" by default. Setting another value re-localises.
        /// </summary>
        public static string CurrentLanguage
        {
            get
            {
                return s_currentLanguage;
            }
            set
            {
                if (s_currentLanguage == value)
                {
                    return;
                }
                s_currentLanguage = value;
                LocalizeAll();
            }
        }

        /// <summary>
        /// Loads the language source once.
        /// </summary>
        public static void InitializeIfNeeded()
        {
            if (s_initialised)
            {
                return;
            }
            s_initialised = true;

            string path = Path.Combine(AppContext.BaseDirectory, "Resources", SourceFileName);
            if (!File.Exists(path))
            {
                Debug.LogError("I2 language source not found: " + path);
                return;
            }

            JObject root = JObject.Parse(File.ReadAllText(path));
            JArray languages = root["Languages"] as JArray;
            if (languages != null)
            {
                foreach (JToken language in languages)
                {
                    s_languages.Add((string)language);
                }
            }

            JObject terms = root["Terms"] as JObject;
            if (terms != null)
            {
                foreach (KeyValuePair<string, JToken> term in terms)
                {
                    JArray texts = term.Value as JArray;
                    if (texts != null)
                    {
                        s_terms[term.Key] = texts.ToObject<string[]>();
                    }
                    else
                    {
                        s_terms[term.Key] = new string[] { (string)term.Value };
                    }
                }
            }
        }

        /// <summary>
        /// Returns the term's text in the current language (or in overrideLanguage). A language the source
        /// lacks uses the first language. A missing term (or a term with no text) returns the term itself, so
        /// callers always get something showable; a null term returns null. The RTL and parameter options
        /// are accepted and ignored.
        /// </summary>
        public static string GetTermTranslation(string Term, bool FixForRTL = true, int maxLineLengthForRTL = 0, bool ignoreRTLnumbers = true, bool applyParameters = false, GameObject localParametersRoot = null, string overrideLanguage = null)
        {
            InitializeIfNeeded();
            if (string.IsNullOrEmpty(Term))
            {
                return Term;
            }

            string[] texts;
            if (!s_terms.TryGetValue(Term, out texts) || texts == null || texts.Length == 0)
            {
                return Term;
            }

            int index = s_languages.IndexOf(overrideLanguage ?? s_currentLanguage);
            if (index < 0 || index >= texts.Length || string.IsNullOrEmpty(texts[index]))
            {
                index = 0;
            }
            return string.IsNullOrEmpty(texts[index]) ? Term : texts[index];
        }

        private static void LocalizeAll()
        {
            OnLocalizeCallback handler = OnLocalizeEvent;
            if (handler != null)
            {
                handler();
            }
        }
    }

    /// <summary>
    /// Puts a term's translation into the Text on the same GameObject when enabled, when the term changes and
    /// when the language changes. Before the text is written, LocalizeEvent runs (wired in the scene); a
    /// listener may read and replace MainTranslation, and the final MainTranslation is what is shown.
    /// </summary>
    public class Localize : MonoBehaviour
    {
        /// <summary>
        /// The translation being applied; valid while LocalizeEvent runs. Null when there is nothing to show.
        /// </summary>
        public static string MainTranslation;

        [SerializeField]
        private string m_term = "";

        [SerializeField]
        private string m_secondaryTerm = "";

        /// <summary>
        /// Called during each localisation, before the text is written (the scene's "on localize" callback).
        /// </summary>
        public UnityEvent LocalizeEvent = new UnityEvent();

        /// <summary>
        /// The primary term; setting it localises again.
        /// </summary>
        public string Term
        {
            get { return m_term; }
            set { SetTerm(value); }
        }

        /// <summary>
        /// Sets the primary term and localises the text.
        /// </summary>
        public void SetTerm(string primary)
        {
            m_term = primary;
            OnLocalize();
        }

        /// <summary>
        /// Returns the primary and secondary terms in use.
        /// </summary>
        public void GetFinalTerms(out string primaryTerm, out string secondaryTerm)
        {
            primaryTerm = m_term;
            secondaryTerm = m_secondaryTerm;
        }

        /// <summary>
        /// Translates the term, lets LocalizeEvent adjust MainTranslation, then writes it to the Text. With no
        /// term and no listener changing MainTranslation, the text is left as it is.
        /// </summary>
        public void OnLocalize()
        {
            MainTranslation = string.IsNullOrEmpty(m_term) ? null : LocalizationManager.GetTermTranslation(m_term);

            if (LocalizeEvent != null)
            {
                LocalizeEvent.Invoke();
            }

            if (MainTranslation != null)
            {
                Text text = GetComponent<Text>();
                if (text != null)
                {
                    text.text = MainTranslation;
                }
            }
        }

        private void OnEnable()
        {
            LocalizationManager.OnLocalizeEvent += OnLocalize;
            OnLocalize();
        }

        private void OnDisable()
        {
            LocalizationManager.OnLocalizeEvent -= OnLocalize;
        }
    }
}
