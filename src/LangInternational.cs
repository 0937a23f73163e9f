/*
 * Keeps one persistent instance that loads translations from an XML text asset and applies them to
 * registered labels. Awake keeps the first instance across scene loads and destroys later copies,
 * then deserializes strings_xml into a list of word ids, each with one string per language.
 * LangItem components register themselves here. TranslateItems sets the current language and
 * rewrites every registered label, matching each one by its GameObject name. The
 * TranslateItemValue overloads look up single strings for code that builds label text itself.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml;
using System.IO;

public class LangInternational : MonoBehaviour {
	public static LangInternational instance;

    public TextAsset strings_xml;
    public UIFont font_eng_us;
    public UIFont font_ru_ru;
    public Color[] color_3Def;


    /// <summary>
    /// One translated word: its id and one string per language, indexed by LangID value, so index 0
    /// is ENG_US and index 1 is RU_RU.
    /// </summary>
    [XmlRoot ( "strings" )]
    public class TranslationItem
    {
        [XmlAttribute ( "id" )]
        public string word_id;

        [XmlArray ( "array" )]
        [XmlArrayItem ( "item" )]
        public List<string> translation;
    }

    public enum LangID {
        NONE = -1,
        ENG_US = 0,
        RU_RU = 1
    }



    /// <summary>
    /// Stays NONE until the first TranslateItems call; while it is NONE, RegisterItem only stores
    /// items.
    /// </summary>
    LangID lang_current = LangID.NONE;


    /// <summary>
    /// Holds every registered label, so each TranslateItems call reaches them all. A label registered
    /// after a language was chosen is also translated at once.
    /// </summary>
    static List<LangItem> lItems = new List<LangItem> ();


    List<TranslationItem> translationItems;

	void Awake () {
		// Any later copy destroys its own GameObject, so instance stays the first one, which alone
		// loads the strings.
		if ( instance ) {
			DestroyImmediate ( gameObject );
		}
		else {
			DontDestroyOnLoad ( gameObject );
			instance = this;
			Init ();
        }
	}

    /// <summary>
    /// Maps a code to a LangID value without regard to case: "us" gives 0, "RU" gives 1, and
    /// anything else gives -1. A null code throws on ToUpper.
    /// </summary>
    public int CountryCodeToLangId ( string c_code ) {
        int lang_id = -1;

        switch ( c_code.ToUpper () ) {
            case "US":
                lang_id = 0;
                break;
            case "RU":
                lang_id = 1;
                break;
        }

        return lang_id;
    } 
    
    public bool IsCountryCodeHasLang ( string c_code ) {
        if ( CountryCodeToLangId ( c_code ) == -1 ) {
            return false;
        }
        else {
            return true;
        }
    }

    public LangID GetLangCurrent () {
        return this.lang_current;
    }

	public void RegisterItem ( LangItem it ) {

        lItems.Add ( it );
        if ( lang_current != LangID.NONE ) {
            TranslateLableItem ( it );
        }
	}

    public void UnregisterItem ( LangItem l_item  ) {
        lItems.Remove ( l_item );
    }

    /// <summary>
    /// Looks up word_id and writes value, a space, then the translation into the label, switching
    /// its font to match the language. An unknown id gives a null lookup, and a call made before
    /// any language is set indexes with -1; either one throws.
    /// </summary>
    public void TranslateItemValue ( string word_id, string value, UILabel lbl_item ) {
        TranslationItem myTranslationItem = translationItems.Find ( item => {
            return word_id == item.word_id;
        } );


        string strbody =  myTranslationItem.translation [ (int)lang_current ];


        lbl_item.text = value + " " + strbody;

        switch ( this.lang_current ) {
            case LangID.ENG_US:
                lbl_item.bitmapFont = font_eng_us;
                break;
            case LangID.RU_RU:
                lbl_item.bitmapFont = font_ru_ru;
                break;
        }
    }
    /// <summary>
    /// Same lookup, returning only the translation text, with the same failures for an unknown id
    /// or an unset language.
    /// </summary>
    public string TranslateItemValue ( string word_id ) {
        TranslationItem myTranslationItem = translationItems.Find ( item => {
            return word_id == item.word_id;
        } );


        string strbody = myTranslationItem.translation [ (int)lang_current ];


        return strbody;
    }

    /// <summary>
    /// Writes a language's display name and matching font into the label; ids other than 0 and 1
    /// leave the label unchanged.
    /// </summary>
    public void GetLangDescription(int lang_id, UILabel lbl_item)
    {
        if (lang_id == 0)
        {
            lbl_item.text = "English";
            lbl_item.bitmapFont = font_eng_us;
        }
		if ( lang_id == 1 )
		{
			lbl_item.text = "Русский";
			lbl_item.bitmapFont = font_ru_ru;
		}
    }
    
    /// <summary>
    /// Returns a name for ids 0 and 1 and an empty string for any other id.
    /// </summary>
    public string GetLangDescription(int lang_id)
    {
		string lang_description = string.Empty;

        if (lang_id == 0)
        {
			lang_description = "English";
        }
		if ( lang_id == 1 )
		{
			lang_description = "RUSSIAN";
		}
		return lang_description;
    }

	/// <summary>
	/// Each item is translated inside its own try, so a label that throws is skipped and the rest
	/// still update.
	/// </summary>
	public void TranslateItems ( int lang_id ) {
		lang_current = (LangID)lang_id;

        foreach (var it in lItems)
        {
            try
            {
                TranslateLableItem(it);
            }
            catch (System.Exception)
            {
            }
        }
	}

	void TranslateLableItem ( LangItem it) {

        TranslationItem myTranslationItem = translationItems.Find ( item => {
            // Items are matched by their GameObject name with surrounding whitespace trimmed, so
            // the object name must equal a word id; unmatched items are left as they are.
            return it.transform.name.Trim () == item.word_id;
        } );

        if ( myTranslationItem != null ) {

            // Static labels get the text directly, wrapped in *** when use_asterics is set;
            // dynamic ones store it as text_body so that UpdateText can add their prefix.
            if ( it.dynamic_prefix == false ) {
                if ( it.use_asterics ) {
                    it.lbl.text = "*** " + myTranslationItem.translation [ (int)lang_current ] + " ***";
                }
                else {
                    it.lbl.text = myTranslationItem.translation [ (int)lang_current ];
                }
            }
            else {
                it.text_body = myTranslationItem.translation [ (int)lang_current ];
                it.UpdateText ();
            }

            switch ( this.lang_current ) {
                case LangID.ENG_US:
                    it.lbl.bitmapFont = this.font_eng_us;
                    break;
                case LangID.RU_RU:
                    it.lbl.bitmapFont = this.font_ru_ru;
                    break;
            }
        }
    }


	void Init () {
		translationItems = this.DeserializeFromXML ();
    }

    /// <summary>
    /// Writes a list to a fixed file path using the same serializer type that the loader reads
    /// with.
    /// </summary>
    public void SerializeToXML ( List<TranslationItem> _settings ) {
        var serializer = new XmlSerializer ( typeof ( List<TranslationItem> ) );
        var writer = new StreamWriter ( "C:\\Settings.xml" );
        serializer.Serialize ( writer, _settings );
        writer.Close ();
    }

    List<TranslationItem> DeserializeFromXML ()
    {

        XmlSerializer serializer = new XmlSerializer ( typeof ( List<TranslationItem> ) );

        // The whole asset text is parsed in one pass; malformed XML throws from Deserialize and
        // leaves translationItems unset.
        TextReader reader = new StringReader ( strings_xml.text );



        List<TranslationItem> loaded = (List<TranslationItem>)serializer.Deserialize ( reader );
        reader.Close ();

        return loaded;
    }
}
