/*
 * Chooses the updater's user-facing texts in the language of the current UI culture. GetMUIWording
 * takes the parent of CurrentUICulture, lowercases its name and hands the requested Messages value
 * to one per-language table. Each table is a switch that returns a fixed string, or "Not Defined"
 * for any value it does not list. No state is kept, so the language follows the culture that is
 * current on the calling thread at each call, and a culture change takes effect on the next call.
 */
using System;

namespace SAUpdater.MUI
{
    /// <summary>
    /// Declared without an access modifier, so it is internal to its assembly. Every table method
    /// is private and is reached only through GetMUIWording.
    /// </summary>
    class MUIHandler
    {
        /// <summary>
        /// Returns the text for msg in the current UI language, falling back to English. The
        /// optional parameter is passed to the chosen table unchanged.
        /// </summary>
        public static string GetMUIWording(Messages msg, string parameter = null)
        {
            // Parent folds regional cultures onto their language: de-AT and de-CH both have parent
            // de and get German, and pt-BR and pt-PT both get Portuguese. A neutral UI culture
            // such as fr has the invariant culture as its parent, whose name is empty, so it
            // matches no case and gets English. ToLower lets the mixed-case Chinese script names
            // match the lowercase labels below.
            switch (System.Globalization.CultureInfo.CurrentUICulture.Parent.Name.ToLower())
            {
                case "nl":
                    return GetNLWording(msg, parameter);
                case "de":
                    return GetDEWording(msg, parameter);
                case "es":
                    return GetESWording(msg, parameter);
                case "fr":
                    return GetFRWording(msg, parameter);
                case "ja":
                    return GetJAWording(msg, parameter);
                case "pt":
                    return GetPTWording(msg, parameter);
                // A Chinese culture's parent is its script, named zh-Hans/zh-Hant or in the
                // legacy form zh-CHS/zh-CHT depending on the framework; both forms are matched.
                case "zh-chs":
                case "zh-hans":
                    return GetSCWording(msg, parameter);
                case "zh-cht":
                case "zh-hant":
                    return GetTCWording(msg, parameter);
                // Explicit en shares this table with every unmatched name. That includes the empty
                // invariant name and languages that have no table, such as it, which all get
                // English.
                case "en":
                default:
                    return GetENWording(msg, parameter);

            }
        }

        /// <summary>
        /// English table, which is also the fallback for every unlisted culture. All eight tables
        /// map the same eight Messages values in the same order. A value added to the enum must be
        /// added to each table, or that language returns the placeholder instead.
        /// </summary>
        static string GetENWording(Messages msg, string parameter = null)
        {
            switch (msg)
            {

                case SAUpdater.MUI.Messages.UpdateFoundMessage:
                    return "An updated version is available. Would you like to update?";
                case SAUpdater.MUI.Messages.UpdateAvailableMessage:
                    return "Updates available.";
                case SAUpdater.MUI.Messages.UpdateUnAvailableMessage:
                    return "No update available.";
                case SAUpdater.MUI.Messages.UpdateWaitMessage:
                    return "Downloading...Please wait!";
                case SAUpdater.MUI.Messages.UpdateLinkMessage:
                    return "A new version is available. Please go to following link to get it.";
                case Messages.Cancel:
                    return "Cancel";
                case Messages.Download:
                    return "Download";
                case Messages.NewVersion:
                    // Like the version label in every other table, this ends in " : " with nothing
                    // after it. Any version text has to be joined on by the caller.
                    return "New version : ";

            }
            // Reached for any Messages value not listed above. The text is the same English
            // placeholder in every table, so an unmapped message shows untranslated whatever the
            // language.
            return "Not Defined";
        }

        /// <summary>
        /// Dutch table, used when the UI culture's parent is nl, as for nl-NL and nl-BE.
        /// </summary>
        static string GetNLWording(Messages msg, string parameter = null)
        {
            switch (msg)
            {

                case SAUpdater.MUI.Messages.UpdateFoundMessage:
                    return "Een geupdate versie is beschikbaar. Wilt u updaten?";
                case SAUpdater.MUI.Messages.UpdateAvailableMessage:
                    return "Updates zijn beschikbaar";
                case SAUpdater.MUI.Messages.UpdateUnAvailableMessage:
                    return "Geen update beschikbaar.";
                case SAUpdater.MUI.Messages.UpdateWaitMessage:
                    return "Downloaden…Even wachten!";
                case SAUpdater.MUI.Messages.UpdateLinkMessage:
                    return "Een nieuwe versie is beschikbaar. Ga naar de volgende link en haal hem op.";
                case Messages.Cancel:
                    return "Annuleer";
                case Messages.Download:
                    return "Downloaden";
                case Messages.NewVersion:
                    return "Nieuwe versie : ";

            }
            // Same placeholder as the English table, not a Dutch text.
            return "Not Defined";
        }
        /// <summary>
        /// German table, used for every culture whose parent is de.
        /// </summary>
        static string GetDEWording(Messages msg, string parameter = null)
        {
            switch (msg)
            {

                case SAUpdater.MUI.Messages.UpdateFoundMessage:
                    return "Eine aktualisierte Version steht zu Verfügung. Möchten Sie aktualisieren?";
                case SAUpdater.MUI.Messages.UpdateAvailableMessage:
                    return "Aktualisierungen verfügbar";
                case SAUpdater.MUI.Messages.UpdateUnAvailableMessage:
                    return "Keine Aktualisierung verfügbar.";
                case SAUpdater.MUI.Messages.UpdateWaitMessage:
                    return "Download läuft...Bitte warten!";
                case SAUpdater.MUI.Messages.UpdateLinkMessage:
                    // This text ends with a trailing space, unlike the same message in the other
                    // tables, so any text concatenated after it keeps an extra gap.
                    return "Eine neue Version ist verfügbar. Bitte zum folgenden Link gehen, um sie zu erhalten. ";
                case Messages.Cancel:
                    return "Abbrechen";
                case Messages.Download:
                    return "Herunterladen";
                case Messages.NewVersion:
                    return "Neue Version : ";

            }
            return "Not Defined";

        }
        /// <summary>
        /// Spanish table, used for every culture whose parent is es, European or Latin American
        /// alike.
        /// </summary>
        static string GetESWording(Messages msg, string parameter = null)
        {
            switch (msg)
            {

                case SAUpdater.MUI.Messages.UpdateFoundMessage:
                    return "Una versión actualizada está disponible. ¿Quieres actualizar?";
                case SAUpdater.MUI.Messages.UpdateAvailableMessage:
                    return "Actualizaciones disponibles";
                case SAUpdater.MUI.Messages.UpdateUnAvailableMessage:
                    return "No hay actualizaciones disponibles.";
                case SAUpdater.MUI.Messages.UpdateWaitMessage:
                    return "Descargando...Por favor esperar!";
                case SAUpdater.MUI.Messages.UpdateLinkMessage:
                    return "Una nueva versión está disponible. Por favor, vaya al siguiente enlace para obtenerla.";
                case Messages.Cancel:
                    return "Cancelar";
                case Messages.Download:
                    return "Descargar";
                case Messages.NewVersion:
                    return "Nueva versión : ";

            }
            return "Not Defined";

        }
        /// <summary>
        /// French table, used for every culture whose parent is fr, such as fr-FR, fr-CA and fr-BE.
        /// </summary>
        static string GetFRWording(Messages msg, string parameter = null)
        {
            switch (msg)
            {

                case SAUpdater.MUI.Messages.UpdateFoundMessage:
                    return "Une version actualisée est disponible. Voulez-vous mettre à jour\u00A0?";
                case SAUpdater.MUI.Messages.UpdateAvailableMessage:
                    return "Mises à jour disponibles";
                case SAUpdater.MUI.Messages.UpdateUnAvailableMessage:
                    return "Pas de mise à jour disponible.";
                case SAUpdater.MUI.Messages.UpdateWaitMessage:
                    return "Téléchargement en cours…Veuillez patienter!";
                case SAUpdater.MUI.Messages.UpdateLinkMessage:
                    return "Une nouvelle version est disponible. Veuillez aller sur le lien suivant pour l\'obtenir.";
                case Messages.Cancel:
                    return "Annuler";
                case Messages.Download:
                    return "Télécharger";
                case Messages.NewVersion:
                    return "Nouvelle version : ";

            }
            return "Not Defined";

        }

        /// <summary>
        /// Japanese table, used when the parent is ja, as for ja-JP.
        /// </summary>
        static string GetJAWording(Messages msg, string parameter = null)
        {
            switch (msg)
            {

                case SAUpdater.MUI.Messages.UpdateFoundMessage:
                    return "新しいバージョンのソフトウェアがありますが、更新しますか？";
                case SAUpdater.MUI.Messages.UpdateAvailableMessage:
                    return "ソフトウェアの更新があります";
                case SAUpdater.MUI.Messages.UpdateUnAvailableMessage:
                    return "アップデートはありません。";
                case SAUpdater.MUI.Messages.UpdateWaitMessage:
                    return "ダウンロードしています…少々お待ちください!";
                case SAUpdater.MUI.Messages.UpdateLinkMessage:
                    return "ソフトウェアのアップデートがあります。 下記のリンクからダウンロードしてください。";
                case Messages.Cancel:
                    return "取消";
                case Messages.Download:
                    return "ダウンロード";
                case Messages.NewVersion:
                    return "新しいバージョン : ";

            }
            return "Not Defined";

        }
        /// <summary>
        /// Portuguese table, used when the parent is pt. Brazilian and European Portuguese
        /// therefore get the same strings.
        /// </summary>
        static string GetPTWording(Messages msg, string parameter = null)
        {
            switch (msg)
            {

                case SAUpdater.MUI.Messages.UpdateFoundMessage:
                    return "Uma versão atualizada está disponível. Quer atualizar?";
                case SAUpdater.MUI.Messages.UpdateAvailableMessage:
                    return "Atualizações disponíveis";
                case SAUpdater.MUI.Messages.UpdateUnAvailableMessage:
                    return "Não há atualizações disponíveis.";
                case SAUpdater.MUI.Messages.UpdateWaitMessage:
                    return "A transferir…Por favor, aguarde";
                case SAUpdater.MUI.Messages.UpdateLinkMessage:
                    return "A nova versão está disponível. Por favor, vá para o seguinte link para obtê-la.";
                case Messages.Cancel:
                    return "Cancelar";
                case Messages.Download:
                    return "Baixar";
                case Messages.NewVersion:
                    return "Nova Versão : ";

            }
            return "Not Defined";

        }
        /// <summary>
        /// Simplified Chinese table, chosen for parent names zh-hans or zh-chs, as for zh-CN and
        /// zh-SG.
        /// </summary>
        static string GetSCWording(Messages msg, string parameter = null)
        {
            switch (msg)
            {

                case SAUpdater.MUI.Messages.UpdateFoundMessage:
                    return "有更新的版本可用。要进行更新吗？";
                case SAUpdater.MUI.Messages.UpdateAvailableMessage:
                    return "有更新可用。";
                case SAUpdater.MUI.Messages.UpdateUnAvailableMessage:
                    return "没有更新可用。";
                case SAUpdater.MUI.Messages.UpdateWaitMessage:
                    return "正在下载…请等候!";
                case SAUpdater.MUI.Messages.UpdateLinkMessage:
                    return "有新的版本可用。请用下列连结来取得。";
                case Messages.Cancel:
                    return "取消";
                case Messages.Download:
                    return "下载";
                case Messages.NewVersion:
                    return "新版本 : ";

            }
            return "Not Defined";

        }
        /// <summary>
        /// Traditional Chinese table, chosen for parent names zh-hant or zh-cht, as for zh-TW and
        /// zh-HK.
        /// </summary>
        static string GetTCWording(Messages msg, string parameter = null)
        {
            switch (msg)
            {

                case SAUpdater.MUI.Messages.UpdateFoundMessage:
                    return "有新版的軟體,是否要更新?";
                case SAUpdater.MUI.Messages.UpdateAvailableMessage:
                    return "有可用更新";
                case SAUpdater.MUI.Messages.UpdateUnAvailableMessage:
                    return "無可用更新";
                case SAUpdater.MUI.Messages.UpdateWaitMessage:
                    return "下載中…請稍後!";
                case SAUpdater.MUI.Messages.UpdateLinkMessage:
                    return "有新版的軟體,請至以下連結下載.";
                case Messages.Cancel:
                    return "取消";
                case Messages.Download:
                    return "下載";
                case Messages.NewVersion:
                    return "新版本 : ";

            }
            // As in every other table, a Messages value without a case here falls through to the
            // English placeholder.
            return "Not Defined";

        }
    }
}
