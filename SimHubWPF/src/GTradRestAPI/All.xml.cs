/*
 * Declares a translation client contract and the enumerations used with it and by the WPF
 * controls, with no behavior of its own. Each translation is offered three ways, by identifier
 * strings, by Languages values or by language names, each as a blocking call and a Task-returning
 * call. UpdateStatus and StartMode are plain named states.
 */
namespace GTradRestAPI
{
    public interface IGTradRestAPIClient
    {
        // Methods
        Translation Translate(string sourceLanguageId, string targetLanguageId, string text);
        Translation Translate(Languages sourceLanguage, Languages targetLanguage, string text);
        /// <summary>
        /// Takes language names rather than identifiers, and how a name maps to a language is left
        /// to the implementing class.
        /// </summary>
        Translation TranslateFromNames(string sourceLanguageName, string targetLanguageName, string text);
        System.Threading.Tasks.Task<Translation> TranslateAsync(Languages sourceLanguage, Languages targetLanguage, string text);
        System.Threading.Tasks.Task<Translation> TranslateFromNamesAsync(string sourceLanguageName, string targetLanguageName, string text);
        System.Threading.Tasks.Task<Translation> TranslateAsync(string sourceLanguageId, string targetLanguageId, string text);
    }

    public enum Languages
    {
        /// <summary>
        /// Values run consecutively from 0 to 63, so any integer stored or cast from these depends
        /// on this order staying fixed.
        /// </summary>
        af = 0,
        sq = 1,
        ar = 2,
        az = 3,
        eu = 4,
        be = 5,
        bn = 6,
        bg = 7,
        ca = 8,
        zh_CN = 9,
        zh_TW = 10,
        hr = 11,
        cs = 12,
        da = 13,
        nl = 14,
        en = 15,
        eo = 16,
        et = 17,
        tl = 18,
        fi = 19,
        fr = 20,
        gl = 21,
        ka = 22,
        de = 23,
        el = 24,
        gu = 25,
        ht = 26,
        iw = 27,
        hi = 28,
        hu = 29,
        ice = 30,
        id = 31,
        ga = 32,
        it = 33,
        ja = 34,
        kn = 35,
        ko = 36,
        la = 37,
        lv = 38,
        lt = 39,
        mk = 40,
        ms = 41,
        mt = 42,
        no = 43,
        fa = 44,
        pl = 45,
        pt = 46,
        ro = 47,
        ru = 48,
        sr = 49,
        sk = 50,
        sl = 51,
        es = 52,
        sw = 53,
        sv = 54,
        ta = 55,
        te = 56,
        th = 57,
        tr = 58,
        uk = 59,
        ur = 60,
        vi = 61,
        cy = 62,
        yi = 63
    }
}

namespace SimHubWPF.Controls
{
    public enum UpdateStatus
    {
        /// <summary>
        /// As member 0, NotStarted is the value an unassigned UpdateStatus holds.
        /// </summary>
        NotStarted,
        Downloading,
        Decompressing,
        ReadyToInstall,
        Failed
    }

    public enum StartMode
    {
        /// <summary>
        /// As member 0, GameList is the value an unassigned StartMode holds.
        /// </summary>
        GameList,
        RestoreLast,
        SpecificPlugin
    }
}
