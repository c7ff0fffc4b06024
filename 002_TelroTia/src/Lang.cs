/*
 * Holds the launcher's user-facing texts in English and Russian and returns the one that matches
 * the current language code. The static constructor fills one dictionary that maps a dotted key to
 * a two-slot array (English first, Russian second), calling A once per entry. That happens once,
 * before any static member of the class can be used, so lookups never see a half-built table. T
 * looks a key up, uses the Russian slot only when Code is exactly "ru" and that slot is not empty,
 * and otherwise uses English; its overload with arguments then runs string.Format on the chosen
 * text. Set reduces any code to "ru" or "en", and Guess proposes a starting code from the Windows
 * UI language or the server's data folders without setting it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace TelroTia
{
    public static partial class Lang
    {
        /// <summary>
        /// Current language code, read by T on every lookup. Only the exact string "ru" selects
        /// Russian; any other value, such as "RU", "ru-RU", "de" or null, behaves as English. Set
        /// writes only "ru" or "en" here, but the field is public and writable, so a direct
        /// assignment skips that normalisation. Changing it affects only later T calls: strings
        /// already returned and shown somewhere keep their old language.
        /// </summary>
        public static string Code = "en";

        /// <summary>
        /// Key-to-texts table: slot 0 is English and slot 1 is Russian. Keys are dotted names
        /// grouped by their first part (tab., btn., status., host., join. and so on) and compared
        /// with the default ordinal, case-sensitive comparer, so "Tab.news" would not find
        /// "tab.news". The reference is readonly but the contents are not; A is the only writer
        /// shown, and all of its calls here sit in the static constructor, so once that has run,
        /// lookups only read.
        /// </summary>
        static readonly Dictionary<string, string[]> Text = new Dictionary<string, string[]>();

        /// <summary>
        /// Stores one entry through the indexer rather than Add, so a repeated key replaces the
        /// earlier pair instead of throwing, and the last call for a key wins. An empty Russian
        /// text is stored as given; T treats it as missing and falls back to English. Example:
        /// after A("add.go", "Add", "") and with Code "ru", T("add.go") returns "Add".
        /// </summary>
        static void A(string key, string en, string ru)
        {
            // A fresh two-element array per call, so no two keys share one array and replacing a
            // key never alters another entry.
            Text[key] = new string[] { en, ru };
        }

        /// <summary>
        /// Runs exactly once, before the first access to any static member of Lang, including a
        /// read of Code, so a caller can never look up a key before the table is complete. The
        /// order of the calls below does not matter for lookups, except that a later call with the
        /// same key overwrites an earlier one. If any statement here threw, the type would fail to
        /// initialise and every later use of Lang would throw TypeInitializationException, so every
        /// entry must stay a plain constant.
        /// </summary>
        static Lang()
        {
            // -- The window --
            A("app", "WoW Forever Bots", "WoW Forever Bots");
            // Plain captions with no format slots. T(key) returns them as they are, and T(key,
            // args) with extra arguments also returns them unchanged, because string.Format
            // ignores arguments that no placeholder uses. Other entries quote these captions by
            // wording, so renaming one here leaves those sentences naming the old caption.
            A("tab.news", "News", "Новости");
            A("tab.notes", "Patch notes", "Изменения");
            A("tab.server", "Server", "Сервер");
            A("tab.settings", "Settings", "Настройки");
            A("tab.ai", "AI bots", "ИИ-боты");
            // One text with no slots. The Russian half is split across two source lines only by
            // the argument list; it is still a single literal, so no line break appears in the
            // returned text.
            A("news.empty", "No news yet. News and patch notes are read from the release page on GitHub when the launcher can reach it.",
                "Новостей пока нет. Новости и список изменений читаются со страницы релизов на GitHub, когда есть доступ в интернет.");

            // -- Server tab --
            A("btn.start", "Start server", "Запустить сервер");
            A("btn.stop", "Stop server", "Остановить сервер");
            A("btn.restart", "Restart", "Перезапустить");
            A("btn.autorestart", "Auto-restart", "Авто-перезапуск");
            A("btn.update", "Update", "Обновить");
            A("btn.account", "Create account", "Создать аккаунт");
            A("btn.settingsfile", "Bots / settings", "Боты / настройки");
            A("btn.backup", "Backup now", "Сделать резервную копию");
            A("btn.console", "Console menu", "Консольное меню");
            A("btn.add", "Add...", "Добавить...");
            A("btn.remove", "Remove", "Удалить");
            // This caption is quoted by wording in ask.untrustedhost, join.err.address-style help
            // texts and the join.* entries ("Join a friend"), in both languages; changing one side
            // means checking the quoted forms in the others.
            A("btn.join", "Join a friend", "Подключиться к другу");
            A("btn.browse", "Browse...", "Обзор...");
            A("btn.close", "Close", "Закрыть");
            // Upper-case caption; texts such as err.searching, join.nogame, start.own.next and
            // untested.restarting tell the user to press PLAY or PLAY NOW, and their Russian
            // halves quote «ИГРАТЬ», so the wording here and there has to change together.
            A("btn.play", "PLAY NOW", "ИГРАТЬ");
            A("btn.ingame", "IN GAME", "В ИГРЕ");
            // English and Russian texts are identical here and for "app", so T returns the same
            // string whatever Code holds; the Russian slot still has to be non-empty, or it would
            // just fall back to the same English text anyway.
            A("play.sub", "FOREVER BOTS", "FOREVER BOTS");
            A("play.sub.running", "GAME RUNNING", "ИГРА ЗАПУЩЕНА");
            A("play.sub.offline", "SERVER OFFLINE", "СЕРВЕР ВЫКЛЮЧЕН");

            // One slot, {0}, surrounded by literal text that includes three spaces before the
            // bracket. Example: T("server.hint", "on") returns "Auto-restart: on   (the server is
            // started again by itself if it crashes)". The two short entries below are single
            // words that fit that slot in their own language.
            A("server.hint", "Auto-restart: {0}   (the server is started again by itself if it crashes)",
                "Авто-перезапуск: {0}   (сервер сам запустится снова, если упадёт)");
            A("server.on", "on", "вкл");
            A("server.off", "off", "выкл");

            // Status labels with no slots, except status.ms below, which takes one value.
            A("status.title", "REALM STATUS", "СОСТОЯНИЕ");
            A("status.online", "Online", "В сети");
            A("status.starting", "Starting", "Запуск");
            A("status.offline", "Offline", "Выключен");
            A("status.checking", "Checking...", "Проверка...");
            A("status.login", "Login", "Вход");
            A("status.world", "World", "Мир");
            A("status.noanswer", "no answer", "нет ответа");
            // One slot followed by the unit. T("status.ms", 42) returns "42 ms" with Code "en" and
            // "42 мс" with Code "ru". The number itself is formatted with the thread's current
            // culture, not with Code, so a fractional value such as 4.5 becomes "4,5" on a
            // Russian-culture thread even when the text is English.
            A("status.ms", "{0} ms", "{0} мс");
            A("status.server", "SERVER", "СЕРВЕР");
            A("status.autorestart", "Auto-restart", "Авто-перезапуск");

            // Status sentences with no slots; the "ready" text is upper-case at its start in both
            // languages, so it is returned exactly like that and any casing change has to be made
            // here.
            A("msg.keepopen", "Keep this window open while you play.", "Не закрывайте это окно, пока играете.");
            A("msg.ready", "READY. If your first attempt to enter failed, enter again without closing the game.",
                "ГОТОВО. Если первый вход не удался, войдите ещё раз, не закрывая игру.");
            A("msg.starting", "The server is starting.", "Сервер запускается.");
            A("msg.startingfirst", "The server is starting. The first start after an update takes a few minutes.",
                "Сервер запускается. Первый запуск после обновления занимает несколько минут.");
            // These two texts name the Server tab and the Start server button by their captions
            // (tab.server, btn.start); the Russian half quotes the Russian captions in «» marks,
            // so both halves follow their own caption entries.
            A("msg.offline.local", "The server is offline. Press Start server in the Server tab.",
                "Сервер выключен. Нажмите «Запустить сервер» на вкладке «Сервер».");
            A("msg.offline.remote", "This server does not answer. Check the address in the Server tab.",
                "Этот сервер не отвечает. Проверьте адрес на вкладке «Сервер».");
            A("msg.gamestarting", "Starting the game...", "Запуск игры...");

            // -- Settings --
            A("version.known", "Bots repack {0}", "Сборка Bots {0}");
            A("version.unknown", "Not an installed repack (version unknown)", "Это не установленная сборка (версия неизвестна)");
            A("version.new", "Bots repack {0} is out", "Вышла сборка Bots {0}");
            // The underscores in _forever_ and _classic_beta_ are literal text; string.Format
            // treats only braces specially, so they pass through T(key, args) unchanged.
            A("set.folder", "Game folder (_forever_ or _classic_beta_)", "Папка игры (_forever_ или _classic_beta_)");
            A("set.folder.none", "(not set, press Browse...)", "(не задана, нажмите «Обзор...»)");
            A("set.tray", "Hide to the tray while the game runs", "Прятать окно в трей, пока идёт игра");
            A("set.update", "Read news and check for a new repack on start", "Читать новости и проверять обновления при запуске");
            A("set.autostart", "Start the server when the launcher opens", "Запускать сервер при открытии лаунчера");
            A("set.look", "Look", "Оформление");
            A("set.language", "Language", "Язык");
            // The key words ember and slate differ from the texts Horde and Alliance; only the key
            // string matters for lookup, so code must ask for "look.ember" and "look.slate"
            // exactly as written here.
            A("look.ember", "Horde", "Орда");
            A("look.slate", "Alliance", "Альянс");

            // -- The Discord pop-up --
            A("discord.title", "Join our Discord", "Наш Discord");
            A("discord.sub", "Help, news and bug reports", "Помощь, новости и сообщения об ошибках");

            // -- Tasks --
            A("task.start", "Starting the server. The first start after an install or update can take several minutes...",
                "Запуск сервера. Первый запуск после установки или обновления может занять несколько минут...");
            A("task.stop", "Saving characters and stopping the server (up to a minute)...",
                "Сохранение персонажей и остановка сервера (до минуты)...");
            A("task.restart", "Restarting the server...", "Перезапуск сервера...");
            A("task.update", "Updating. Please do not close this window...", "Обновление. Не закрывайте это окно...");
            A("task.backup", "Making a backup of accounts, characters and bots...", "Создание резервной копии аккаунтов, персонажей и ботов...");
            A("task.done", "Done.", "Готово.");
            A("update.relaunch", "The launcher was updated too. It now closes and opens again.",
                "Лаунчер тоже обновился. Сейчас он закроется и откроется снова.");
            // task.failed refers to "the text above" without naming it, so it reads correctly only
            // when shown after other output; the string itself carries no slot to insert that
            // output.
            A("task.failed", "That did not finish. The text above says what happened.", "Не удалось завершить. Подробности в тексте выше.");
            A("task.busy", "Something is already running. Wait until it is finished.", "Задача уже выполняется. Дождитесь её завершения.");
            A("task.running", "Working...", "Выполняется...");
            // A pair of long state sentences; the upper-case ON and ВКЛЮЧЁН are part of the text
            // itself, not a format effect.
            A("task.autoreston", "Auto-restart is ON: the server is started again by itself if it crashes.",
                "Авто-перезапуск ВКЛЮЧЁН: сервер сам запустится снова, если упадёт.");
            A("task.autorestoff", "Auto-restart is off. The server keeps running; if it crashes it stays down until you start it.",
                "Авто-перезапуск выключен. Сервер продолжает работать; если он упадёт, он останется выключенным.");
            // task.alreadyup and task.alreadydown are mirror sentences with no slots, so they can
            // be passed to either T overload.
            A("task.alreadyup", "The server is already running.", "Сервер уже запущен.");
            A("task.alreadydown", "The server is not running.", "Сервер не запущен.");

            // -- Questions --
            A("ask.update", "Install the new Bots repack now? The server is stopped and restarted, characters are kept and a backup is made first.",
                "Установить новую сборку Bots сейчас? Сервер будет остановлен и запущен снова, персонажи сохраняются, сначала делается резервная копия.");
            A("ask.update.game", "The game is running. Close it first, then update.", "Игра запущена. Сначала закройте её, затем обновляйте.");
            A("ask.stop", "Stop the server now? Anyone playing on it is disconnected.", "Остановить сервер сейчас? Все, кто играет на нём, будут отключены.");
            // One slot wrapped in quote marks: '{0}' in English and «{0}» in Russian. Example:
            // T("ask.remove", "Home") returns "Remove 'Home' from the list?" or "Удалить «Home» из
            // списка?".
            A("ask.remove", "Remove '{0}' from the list?", "Удалить «{0}» из списка?");
            // Long questions without slots; the ones below use \n\n to split into paragraphs,
            // which reach the user as real line breaks, not as escape text.
            A("ask.closegame", "The game is still running. If you close this window the login key is no longer re-applied when you log out and in again. Close anyway?",
                "Игра ещё запущена. Если закрыть это окно, ключ входа больше не будет применяться повторно при выходе и новом входе. Всё равно закрыть?");
            A("ask.closeserver", "The server is still running. It keeps running after this window is closed. Close the launcher?",
                "Сервер ещё работает. Он продолжит работать после закрытия этого окна. Закрыть лаунчер?");
            A("ask.serveroffline", "The server does not seem to be online. Start the game anyway?",
                "Похоже, сервер не в сети. Всё равно запустить игру?");
            // Three constants joined with + into one string at compile time. The \" sequences put
            // straight double quotes into the English text, while the Russian half uses «»
            // instead. It quotes the captions Host for friends, Join a friend and Join in both
            // languages, so those must match btn.host, btn.join and join.go.
            A("ask.untrustedhost", "This PC does not trust this server's certificate yet, so the game will say \"disconnected\" (BLZ51901016) at login.\n\n"
                + "On the server PC open Host for friends and copy the join code. Here press Join a friend, paste the code and press Join. That sets this server up here.\n\n"
                + "Start the game anyway?",
                "Этот ПК ещё не доверяет сертификату этого сервера, поэтому при входе игра скажет «Вы были отключены» (BLZ51901016).\n\n"
                + "На ПК с сервером откройте «Игра с друзьями» и скопируйте код. Здесь нажмите «Подключиться к другу», вставьте код и нажмите «Подключиться». Так сервер настроится на этом ПК.\n\n"
                + "Всё равно запустить игру?");
            // No slots. Like the other err.* entries it tells the user which button to press,
            // quoting the PLAY caption.
            A("err.searching", "Still looking for your WoW Forever game (at most half a minute). Press PLAY again in a moment.",
                "Ещё ищу вашу игру WoW Forever (не больше полминуты). Нажмите «ИГРАТЬ» ещё раз через мгновение.");
            // Names both folder forms with their executables; no slots, so it is fixed text in
            // both halves.
            A("err.nofolder", "Choose your game folder (_forever_ with Wow.exe, or _classic_beta_ with WowB.exe) to play.",
                "Выберите папку игры (_forever_ с Wow.exe или _classic_beta_ с WowB.exe), чтобы играть.");
            // No slots; the text asks the user to close the game first.
            A("err.gamerunning", "The game is already running. Close it first.", "Игра уже запущена. Сначала закройте её.");
            // Two slots, {0} then {1}, and an empty Russian text, so with Code "ru" T falls back
            // to this English sentence. Example: T("err.hosts", "a", "b") returns "The hosts file
            // could not point a at b, so the game would not reach this server." whatever Code
            // holds.
            A("err.hosts", "The hosts file could not point {0} at {1}, so the game would not reach this server.", "");
            // One slot for a folder path, placed on its own line between \n breaks. "C:\\QuadeVel"
            // in pkg.missing and pkg.spaces below is an escaped backslash, so the text shows a
            // single one.
            A("pkg.temp", "The launcher is running from a temporary folder:\n{0}\n\n"
                + "This happens when it is opened from inside the zip. Right-click the zip, choose Extract All, "
                + "and open QuadeVelLauncher.exe in the unpacked folder.",
                "Лаунчер запущен из временной папки:\n{0}\n\n"
                + "Так бывает, если открыть его прямо из zip-архива. Нажмите на архив правой кнопкой мыши, выберите «Извлечь все» "
                + "и откройте QuadeVelLauncher.exe в распакованной папке.");
            // Two slots. English puts {0} first as a count; Russian moves {0} into parentheses
            // after the sentence, which string.Format handles because placeholders match by index,
            // not position. The literal "<version>" and "<версия>" contain no braces, so
            // formatting leaves them untouched.
            A("pkg.missing", "{0} file(s) of the package are missing or not complete, for example:\n{1}\n\n"
                + "The zip was not fully unpacked. Unpack the whole zip again into a new, empty folder without spaces, "
                + "such as C:\\QuadeVel (right-click the zip, Extract All), and open the launcher from there.\n\n"
                + "The full download is WoW-Forever-Bots-<version>.zip, not the small update zip.",
                "Не хватает файлов пакета или они не полные ({0}), например:\n{1}\n\n"
                + "Архив распакован не полностью. Распакуйте весь архив заново в новую пустую папку без пробелов, "
                + "например C:\\QuadeVel (правой кнопкой по архиву, «Извлечь все»), и откройте лаунчер оттуда.\n\n"
                + "Полная загрузка называется WoW-Forever-Bots-<версия>.zip, а не маленький архив обновления.");
            // One slot for the path, followed by a blank line; the text itself has no braces apart
            // from {0}.
            A("pkg.spaces", "This folder has a space in its path:\n{0}\n\n"
                + "The server can't run from there. Move the whole folder to a path without spaces, such as C:\\QuadeVel, and open the launcher again.",
                "В пути к этой папке есть пробел:\n{0}\n\n"
                + "Сервер не может работать оттуда. Перенесите всю папку в путь без пробелов, например C:\\QuadeVel, и откройте лаунчер снова.");
            // The patch.* and note.* entries are short status lines with no slots, so either T
            // overload returns them as written.
            A("patch.applied", "Server key applied. If the first login failed, log in again.",
                "Ключ сервера применён. Если первый вход не удался, войдите ещё раз.");
            A("patch.again", "Server key applied again.", "Ключ сервера применён снова.");
            A("patch.waiting", "Log in now: the server key is applied when you press Log in.",
                "Войдите в игру: ключ сервера применяется при нажатии «Вход».");
            // patch.retry and patch.several end with "; trying again." and "; waiting." in the
            // text itself; they carry no counter slot.
            A("patch.retry", "Could not write the key; trying again.", "Не удалось записать ключ; повторная попытка.");
            A("patch.several", "Several key tables found; waiting.", "Найдено несколько таблиц ключей; ожидание.");
            A("patch.late", "Press Log in in the game; the server key is applied then. If the login fails, log in again.",
                "Нажмите «Вход» в игре, тогда ключ сервера применится. Если вход не удался, войдите ещё раз.");
            A("note.login", "Type your account and password in the game, then press Log in.",
                "Введите в игре аккаунт и пароль, затем нажмите «Вход».");
            A("note.applied", "Server key applied. If the login failed, press Log in again.",
                "Ключ сервера применён. Если вход не удался, нажмите «Вход» ещё раз.");
            // No slots; the sentence names Windows user accounts, not any value the code fills in.
            A("patch.open", "Could not open the game process. Start the launcher as the same Windows user as the game.",
                "Не удалось открыть процесс игры. Запустите лаунчер от того же пользователя Windows, что и игру.");

            // -- Info lines --
            A("info.name", "Name", "Название");
            // Label words with no slots, except info.ports, which takes two.
            A("info.address", "Address", "Адрес");
            A("info.portal", "Portal name", "Имя портала");
            A("info.group", "Region group", "Группа региона");
            // Two slots in order. Example: T("info.ports", 1, 2) returns "Login port 1, world port
            // 2". With only one argument, string.Format throws on {1}, so the catch in T returns
            // the raw text with both placeholders still in it.
            A("info.ports", "Login port {0}, world port {1}", "Порт входа {0}, порт мира {1}");

            // -- Bots setting --
            A("bots.title", "Bots", "Боты");
            // Long explanatory sentences without slots for the bots settings; each ends in a full
            // stop in both languages.
            A("bots.what", "Wandering bots: how many bots live in the world around you. More bots need more memory.",
                "Боты в мире: сколько ботов живёт в мире вокруг вас. Чем больше ботов, тем больше нужно памяти.");
            A("bots.master", "Bots on (untick: no bots of any kind, as if the server had none)",
                "Боты включены (снимите галочку: никаких ботов, как будто их на сервере нет)");
            A("bots.nowmasteroff", "Now: bots are off, a plain server. No bots of any kind: none in the world, no bots you call yourself, no dungeon finder or battleground bots, no auction house bot.",
                "Сейчас: боты выключены, обычный сервер. Никаких ботов: ни в мире, ни ваших собственных, ни в поиске подземелий и на полях боя, ни на аукционе.");
            A("bots.savedmasteroff", "Saved: bots off. The server starts with no bots at all, the auction house bot included.",
                "Сохранено: боты выключены. Сервер запустится совсем без ботов, и без бота аукциона тоже.");
            A("bots.savedmasteron", "Saved: bots on. The wandering bots below are as you set them.",
                "Сохранено: боты включены. Боты в мире ниже — как вы их выбрали.");
            // One slot, {0}, inside the sentence. The same pattern appears in bots.later and
            // realm.later below; they differ only in the setting the sentence names.
            A("bots.masterlater", "But {0} sets Playerbot.Enable too and wins: take that line out of it.",
                "Но файл {0} тоже задаёт Playerbot.Enable и имеет приоритет: уберите из него эту строку.");
            // Two slots. Example: T("bots.ram", 8, "Low") returns "This PC has 8 GB: Low fits it
            // best." A call with a single argument throws inside string.Format because of {1}, and
            // the caller gets back "This PC has {0} GB: {1} fits it best." unformatted.
            A("bots.ram", "This PC has {0} GB: {1} fits it best.", "На этом ПК {0} ГБ: лучше всего подходит «{1}».");
            A("bots.low", "Low", "Мало");
            A("bots.default", "Normal (the server's default)", "«Обычно» (по умолчанию сервера)");
            A("bots.ownsize", "your own numbers (up to {0} awake)", "ваши собственные числа (до {0} активных)");
            // Four joined constants with \n and \n\n breaks, so the Yes and No lines appear on
            // their own lines. It uses {0} and {1} once each; the Russian half keeps both, so the
            // same two arguments fill either language.
            A("bots.toomany", "This PC has {0} GB of memory. Bots are set to {1}, which is made for 16 GB or more: the server, its bots and the game together can fill the memory and make the whole PC freeze.\n\n"
                + "Yes: switch to Low (best for this PC) and start.\n"
                + "No: keep it and start.\n\n"
                + "This question comes once for this setting; the Bots / settings button changes it any time.",
                "На этом ПК {0} ГБ памяти. Боты: {1}, а это рассчитано на 16 ГБ и больше: сервер, его боты и игра вместе могут занять всю память, и весь ПК зависнет.\n\n"
                + "Да: переключить на «Мало» (лучше для этого ПК) и запустить.\n"
                + "Нет: оставить как есть и запустить.\n\n"
                + "Этот вопрос задаётся один раз для этой настройки; кнопка «Боты / настройки» меняет её в любое время.");
            // The single-word bot level names used alone; bots.offsub below holds two lines split
            // by a \n in both languages.
            A("bots.normal", "Normal", "Обычно");
            A("bots.high", "High", "Много");
            A("bots.off", "Off", "Выкл.");
            A("bots.offsub", "no wandering bots\nyour bots still come", "без ботов в мире\nваши боты остаются");
            // No slots: a full sentence each, quoting the Off level name in «» marks in Russian.
            A("bots.nowoff", "Now: Off: no wandering bots. Your own bots, dungeon finder and battleground bots still come.",
                "Сейчас: «Выкл.»: ботов в мире нет. Ваши боты, боты поиска подземелий и полей боя остаются.");
            // Quotes two in-game captions in English and in Russian; no slots.
            A("bots.savedoff", "Saved: Off. A World bots pick made in game (ForeverBots panel) wins over this until Use config file is pressed there.",
                "Сохранено: «Выкл.». Выбор «Боты в мире» в игре (панель ForeverBots) важнее, пока там не нажата «Как в файле настроек».");
            // Two slots on two lines split by \n. Example: T("bots.sub", 40, 5) returns "40
            // awake\n5 per zone", a two-line string.
            A("bots.sub", "{0} awake\n{1} per zone", "{0} активных\n{1} в зоне");
            // Memory-range labels with no slots; the digits in them are part of the text.
            A("bots.ram0", "under 16 GB", "меньше 16 ГБ");
            A("bots.ram1", "16 GB or more", "от 16 ГБ");
            A("bots.ram2", "32 GB or more", "от 32 ГБ");
            // Three slots. Example: T("bots.numbers", 1, 2, 3) returns "up to 1 awake, 2 per zone,
            // 3 in a city". Fewer than three arguments makes string.Format throw and T returns the
            // text unformatted.
            A("bots.numbers", "up to {0} awake, {1} per zone, {2} in a city", "до {0} активных, {1} в зоне, {2} в столице");
            A("bots.best", "best for this PC", "лучше для этого ПК");
            // Two slots; the Russian half wraps {0} in «» marks and English does not, so the
            // caller passes the same two arguments either way.
            A("bots.now", "Now: {0}: {1}.", "Сейчас: «{0}»: {1}.");
            // bots.own takes one slot, bots.none none.
            A("bots.own", "Now: your own numbers: {0}. Choosing one above replaces them.",
                "Сейчас: ваши собственные числа: {0}. Выбор выше заменит их.");
            A("bots.none", "Now: no Bots lines yet, so the server uses its older bot numbers. Choosing one above sets them.",
                "Сейчас: строк Bots ещё нет, сервер использует старые числа ботов. Выбор выше задаст их.");
            // One slot for a file name.
            A("bots.later", "But {0} sets bot numbers too and wins: take those lines out of it.",
                "Но файл {0} тоже задаёт число ботов и имеет приоритет: уберите из него эти строки.");
            // Two slots, with {1} used twice; string.Format fills every occurrence of an index
            // with the same argument. Example: T("bots.adopted", "a.conf", "b.conf") writes b.conf
            // in both places.
            A("bots.adopted", "{0} set bot numbers too and won over {1}. Its numbers are now in {1} and its lines are turned off (the old file is kept as .bak). The server uses the same numbers as before.",
                "Файл {0} тоже задавал число ботов и имел приоритет над {1}. Его числа теперь в {1}, а его строки отключены (старый файл сохранён как .bak). Сервер использует те же числа, что и раньше.");
            // One slot.
            A("bots.lateroff", "The same lines in {0} were turned off, so this choice is the one the server uses.",
                "Такие же строки в {0} отключены, чтобы сервер использовал именно этот выбор.");
            // Same shape as bots.adopted: {1} appears twice and both occurrences get the second
            // argument.
            A("realm.adopted", "{0} set GameType too and won over {1}. Its value is now in {1} and its line is turned off (the old file is kept as .bak). The realm type stays the same.",
                "Файл {0} тоже задавал GameType и имел приоритет над {1}. Значение теперь в {1}, а его строка отключена (старый файл сохранён как .bak). Тип мира не изменился.");
            // bots.where and bots.saved take one and two slots respectively.
            A("bots.where", "(These lines are in {0}.)", "(Эти строки в {0}.)");
            A("bots.saved", "Saved: {0}: {1}.", "Сохранено: «{0}»: {1}.");
            // Two slots; {1} is followed directly by the literal ".bak", so "x.conf" as the second
            // argument shows as "x.conf.bak".
            A("bots.tidied", "{0} line(s) in your settings file would have stopped the server and were turned off (the old file is {1}.bak).",
                "{0} строк(и) в вашем файле настроек остановили бы сервер и были отключены (старый файл: {1}.bak).");
            // One slot, placed after a colon.
            A("bots.failed", "Could not save: {0}", "Не удалось сохранить: {0}");
            // No slots.
            A("bots.restart", "A running server restarts when you close this window, so the bots change.",
                "Работающий сервер перезапустится, когда вы закроете это окно, чтобы число ботов изменилось.");
            A("bots.file", "Edit the settings file", "Изменить файл настроек");

            // -- Realm type --
            A("btn.realmtype", "Realm type...", "Тип мира...");
            // Realm type captions with no slots.
            A("realm.title", "Realm type", "Тип мира");
            A("realm.what", "The rules for fighting other players on your realm. The game's realm list shows the type after the server restarts.",
                "Правила боя с другими игроками в вашем мире. Список миров в игре покажет тип после перезапуска сервера.");
            A("realm.normal", "Normal", "Обычный");
            A("realm.pvp", "PvP", "PvP");
            A("realm.rp", "RP", "RP");
            A("realm.rppvp", "RP-PvP", "RP-PvP");
            A("realm.ffa", "FFA PvP", "FFA PvP");
            // The keys carry numbers (d0, d1, d6, d8, d16) that are part of the key string. If a
            // key is built from a number, a number with no stored entry makes T return the built
            // key itself, e.g. "realm.d3" comes back as "realm.d3".
            A("realm.d0", "Players of the other faction can attack you only when you turn PvP on yourself.",
                "Игроки другой фракции могут напасть на вас, только если вы сами включили PvP.");
            A("realm.d1", "In contested zones and enemy lands players of the other faction can attack you at any time.",
                "В спорных зонах и на землях врага игроки другой фракции могут напасть на вас в любой момент.");
            A("realm.d6", "Role-play realm; fighting players works as on Normal.", "Ролевой мир; бой с игроками как в «Обычном».");
            A("realm.d8", "Role-play realm; fighting players works as on PvP.", "Ролевой мир; бой с игроками как в «PvP».");
            // Plain sentences with no slots.
            A("realm.d16", "Everyone can attack everyone outside cities and inns, your own faction too. The realm list shows it as PvP.",
                "Все могут нападать на всех вне городов и таверн, даже на свою фракцию. В списке миров он показан как PvP.");
            A("realm.onefaction", "A new character must be of the same faction as the account's other characters here; characters you already have stay.",
                "Новый персонаж должен быть той же фракции, что и другие персонажи учётной записи здесь; уже созданные персонажи остаются.");
            // realm.now and realm.saved wrap {0} in «» in Russian only.
            A("realm.now", "Now: {0}.", "Сейчас: «{0}».");
            // One slot after "GameType = ".
            A("realm.own", "Now: your own GameType = {0}. Choosing one above replaces it.",
                "Сейчас: ваш собственный GameType = {0}. Выбор выше заменит его.");
            // One slot, same form as bots.later.
            A("realm.later", "But {0} sets GameType too and wins: take that line out of it.",
                "Но файл {0} тоже задаёт GameType и имеет приоритет: уберите из него эту строку.");
            A("realm.saved", "Saved: {0}.", "Сохранено: «{0}».");
            // No slots.
            A("realm.restart", "A running server restarts when you close this window, so the new type takes effect.",
                "Работающий сервер перезапустится, когда вы закроете это окно, чтобы новый тип вступил в силу.");

            // Same English text as btn.close; they are separate keys, so either can change without
            // affecting the other.
            A("chat.close", "Close", "Закрыть");

            // -- Around the server --
            A("ru.nopack", "Battle.net has not downloaded Russian for this game yet, so it starts in English this time. "
                + "In Battle.net: WoW Forever, the gear next to Play, Game Settings, Game Languages: Text Language Russian (and Spoken Language if you like). "
                + "Let it download, then press PLAY here again.",
                "Battle.net ещё не скачал русский язык для этой игры, поэтому сейчас она запустится на английском. "
                + "В Battle.net: WoW Forever, шестерёнка рядом с «Играть», «Настройки игры», «Языки игры»: язык текста «Русский» (и язык озвучки, если хотите). "
                + "Дождитесь загрузки и снова нажмите «ИГРАТЬ» здесь.");
            // No slots; the executable names inside are plain text.
            A("build.hint", "Update the game with Battle.net (WoW Forever), then choose its folder: the one with _forever_ (Wow.exe) or _classic_beta_ (WowB.exe).",
                "Обновите игру через Battle.net (WoW Forever), затем выберите её папку: ту, где _forever_ (Wow.exe) или _classic_beta_ (WowB.exe).");
            // build.newer.update takes {0} and {1}; build.newer.wait and build.older each take
            // only {0}.
            A("build.newer.update", "The newest Bots repack ({0}) works with build {1}: press Update on the Server tab to get it.",
                "Новая сборка Bots ({0}) работает с версией {1}: нажмите «Обновить» на вкладке «Сервер».");
            A("build.newer.wait", "Battle.net has updated the game to build {0}, newer than this repack knows. A repack update for it usually follows soon (see our Discord).",
                "Battle.net обновил игру до версии {0}, которую эта сборка ещё не знает. Обновление сборки обычно выходит вскоре (см. наш Discord).");
            A("build.older", "Update the game with Battle.net (WoW Forever) to build {0}.",
                "Обновите игру через Battle.net (WoW Forever) до версии {0}.");
            // Five slots, {0} to {4}, with {3} placed between blank lines. A call with fewer than
            // five arguments makes string.Format throw, and T returns the text with its raw
            // placeholders. build.ask.play and build.ask.folder below are whole sentences with no
            // slots.
            A("build.ask", "The game in {0} is build {1}. This server is set up for {2}.\n\n{3}\n\nWith another build you can log in, but the realm list may stay empty. {4}",
                "Игра в {0} версии {1}. Этот сервер настроен на {2}.\n\n{3}\n\nС другой версией вход возможен, но список миров может остаться пустым. {4}");
            A("build.ask.play", "Start the game anyway?", "Всё равно запустить игру?");
            A("build.ask.folder", "Use this folder anyway?", "Всё равно использовать эту папку?");

            // -- Untested builds --
            A("build.untested.title", "Untested game build", "Непроверенная версия игры");
            // Three slots, with {1} used several times in both languages, each filled by the same
            // second argument. It joins six constants per language; "\n- " starts each dash line.
            A("build.untested", "The game ({0}) is build {1}. Battle.net has updated it to a build this repack has not been tested with yet (it knows {2}).\n\n"
                + "You can play it anyway, AT YOUR OWN RISK:\n- the game can crash or disconnect,\n- some things can look or work wrong (visual bugs, missing or odd game data),\n"
                + "- it is not supported: please report what you see in #bug-report on our Discord.\n\n"
                + "A repack update for this build usually follows soon; it then replaces this.\n\n"
                + "This PC's server will let build {1} in from now on (it restarts if it is running). You are asked only once for this build; Settings, Untested builds takes it back.\n\n"
                + "Play build {1} anyway?",
                "Игра ({0}) версии {1}. Battle.net обновил её до версии, с которой эта сборка ещё не проверена (она знает {2}).\n\n"
                + "Можно играть и так, НА СВОЙ СТРАХ И РИСК:\n- игра может вылетать или отключаться,\n- что-то может выглядеть или работать неправильно (графические ошибки, странные или отсутствующие игровые данные),\n"
                + "- это не поддерживается: пожалуйста, сообщайте о замеченном в #bug-report в нашем Discord.\n\n"
                + "Обновление сборки для этой версии обычно выходит вскоре и тогда заменит это.\n\n"
                + "Сервер этого ПК с этого момента будет пускать версию {1} (если он запущен, он перезапустится). Вопрос задаётся один раз для этой версии; отменить можно в «Настройки», «Непроверенные версии».\n\n"
                + "Всё равно играть на версии {1}?");
            // One slot each; untested.playing also names a Discord channel as plain text.
            A("untested.restarting", "Restarting the server so it lets in build {0}; press PLAY when it is up.",
                "Сервер перезапускается, чтобы пускать версию {0}; нажмите «ИГРАТЬ», когда он запустится.");
            A("untested.playing", "Untested build {0}, at your own risk: report problems in #bug-report.",
                "Непроверенная версия {0}, на свой риск: о проблемах пишите в #bug-report.");
            // Captions and labels with no slots.
            A("btn.untested", "Untested builds", "Непроверенные версии");
            A("host.builds", "New game build", "Новая версия игры");
            A("untested.title", "Untested game builds", "Непроверенные версии игры");
            // Two slots, with {1} written before {0} in the text; the order of the arguments in
            // the call still decides which value is which, so T("untested.what", a, b) puts b
            // first.
            A("untested.what", "Builds newer than this repack knows ({1}) that this PC's server lets in anyway, at the players' own risk (crashes, disconnects, visual bugs). Only newer {0} builds can be added. A repack update that knows a build removes it here.",
                "Версии новее известных этой сборке ({1}), которые сервер этого ПК всё равно пускает, на риск игроков (вылеты, отключения, графические ошибки). Добавить можно только более новые версии {0}. Обновление сборки, которое знает версию, убирает её отсюда.");
            // No slots.
            A("untested.list", "Let in now:", "Сейчас пускаются:");
            A("untested.none", "None: only the builds this repack knows are let in.", "Нет: пускаются только версии, известные этой сборке.");
            // No slots; the example number in the text is part of the literal.
            A("untested.build", "Build number (for example 70700):", "Номер версии (например 70700):");
            A("untested.add", "Allow", "Разрешить");
            A("untested.remove", "Stop letting in the selected build", "Больше не пускать выбранную версию");
            // Two slots; {0} appears several times and every occurrence gets the first argument.
            A("build.untested.host", "Let players on build {0} into this PC's server? This repack has not been tested with that build yet (it knows {1}).\n\n"
                + "They play AT THEIR OWN RISK: the game can crash or disconnect, and some things can look or work wrong (visual bugs, missing or odd game data). "
                + "Tell them to report problems in #bug-report on our Discord.\n\n"
                + "A repack update for this build usually follows soon; it then replaces this.\n\n"
                + "Let build {0} in?",
                "Пускать игроков с версией {0} на сервер этого ПК? Эта сборка с этой версией ещё не проверена (она знает {1}).\n\n"
                + "Они играют НА СВОЙ СТРАХ И РИСК: игра может вылетать или отключаться, что-то может выглядеть или работать неправильно (графические ошибки, странные или отсутствующие игровые данные). "
                + "Попросите их сообщать о проблемах в #bug-report в нашем Discord.\n\n"
                + "Обновление сборки для этой версии обычно выходит вскоре и тогда заменит это.\n\n"
                + "Пускать версию {0}?");
            // One slot inside escaped straight quotes in English and «» in Russian.
            A("untested.bad", "\"{0}\" is not a build number. Type only the last number of the game version, for example 70700.",
                "«{0}» не номер версии. Введите только последнее число версии игры, например 70700.");
            // One slot each in untested.have, untested.added and untested.removed.
            A("untested.have", "Build {0} is already let in.", "Версия {0} уже пускается.");
            // Three slots. Example: T("untested.notnewer", 5, "X", 4) returns "Build 5 can't be
            // added: only X builds newer than 4 can be played untested. Older builds: update the
            // game with Battle.net."
            A("untested.notnewer", "Build {0} can't be added: only {1} builds newer than {2} can be played untested. Older builds: update the game with Battle.net.",
                "Версию {0} добавить нельзя: на свой риск можно играть только на версиях {1} новее {2}. Для старых версий обновите игру через Battle.net.");
            A("untested.added", "Build {0} is let in after the server restarts.", "Версия {0} будет пускаться после перезапуска сервера.");
            A("untested.removed", "Build {0} is no longer let in after the server restarts.", "Версия {0} больше не будет пускаться после перезапуска сервера.");
            // No slots.
            A("untested.restart", "Changes take effect when the server restarts (the launcher restarts a running server when you close this window).",
                "Изменения вступают в силу после перезапуска сервера (лаунчер перезапустит работающий сервер, когда вы закроете это окно).");

            // -- AI bots --
            A("ai.tier.cpu", "No graphics card", "Без видеокарты");
            A("ai.tier.low", "Low", "Слабый");
            A("ai.tier.med", "Medium", "Средний");
            A("ai.tier.high", "High", "Мощный");
            A("ai.need.cpu", "any PC", "любой ПК");
            // One slot before " GB+".
            A("ai.need.card", "card {0} GB+", "карта от {0} ГБ");
            A("ai.box", "AI BOTS", "ИИ-БОТЫ");
            // ai.box.on takes one slot; ai.box.off and ai.box.other take none.
            A("ai.box.on", "On: {0}", "Включены: {0}");
            A("ai.box.off", "Off (click to set up)", "Выключены (нажмите)");
            A("ai.box.other", "On (started by hand)", "Включены (вручную)");
            A("ai.suggested", "suggested", "советуем");
            // ai.pc.card takes three slots, but ai.pc.nocard below takes two, with memory at {0};
            // the same argument list given to both would put values in different places.
            A("ai.pc.card", "This PC: graphics card {0} GB, memory {1} GB. Suggested: {2}.", "Этот ПК: видеокарта {0} ГБ, память {1} ГБ. Советуем: {2}.");
            A("ai.pc.nocard", "This PC: graphics card not found, memory {0} GB. Suggested: {1}.", "ПК: видеокарта не найдена, память {0} ГБ. Советуем: {1}.");
            // The Russian text ends after the list and has no counterpart for the English last
            // sentence; T returns whichever half Code picks, with no check that the halves match.
            A("ai.what", "Bots talk like players: they answer whispers and party chat, remember you, like or dislike you, and do what you ask when they want to (fight, cast spells, follow, sit, dance...). Pick what this PC can run.",
                "Боты общаются как игроки: отвечают на шёпот и в группе, помнят вас, могут любить или не любить и делают, что вы просите, если захотят (бой, заклинания, за мной, сесть, танец...).");
            A("ai.swear", "Bots may swear (rude words only, never slurs)", "Боты могут ругаться (без оскорблений)");
            A("ai.on.download", "Download and turn on", "Скачать и включить");
            A("ai.on", "Turn on", "Включить");
            A("ai.on.change", "Apply the change", "Применить");
            A("ai.on.again", "Check and turn on", "Проверить и включить");
            A("ai.off", "Turn off", "Выключить");
            A("ai.remove", "Remove models", "Удалить модели");
            // ai.state.on takes two slots, ai.state.oldchat one, ai.state.off none.
            A("ai.state.on", "AI bots are on: {0} ({1})", "ИИ-боты включены: {0} ({1})");
            A("ai.state.off", "AI bots are off", "ИИ-боты выключены");
            A("ai.state.oldchat", "The old bot chat is on ({0}): turn on AI bots to replace it", "Включён старый чат ботов ({0}): включите ИИ-ботов вместо него");
            A("ai.run.on", "Running now.", "Работают сейчас.");
            A("ai.state.other", "AI bots are on (started by hand)", "ИИ-боты включены (запущены вручную)");
            // Two slots; ai.run.other.realmoff has none.
            A("ai.run.other", "Another AI program answers for the bots: {0}, {1} at a time.", "Ботам отвечает другая ИИ-программа: {0}, по {1} сразу.");
            A("ai.run.other.realmoff", "Another AI program runs, but the realm has the bridge off.", "Другая ИИ-программа запущена, но мост на сервере выключен.");
            A("ai.other.note", "Nothing to download: just play. To set AI bots up here instead, close the other AI program first.",
                "Ничего скачивать не нужно: просто играйте. Чтобы настроить ИИ-ботов здесь, сначала закройте другую ИИ-программу.");
            A("ai.other.ask", "Another AI program already answers for the bots (started by hand). Close it first, then press the button again.",
                "Ботам уже отвечает другая ИИ-программа (запущена вручную). Сначала закройте её, потом нажмите кнопку снова.");
            A("ai.run.starting", "Starting with the server...", "Запускаются вместе с сервером...");
            A("ai.run.withserver", "They start with the server.", "Запускаются вместе с сервером.");
            A("ai.run.nopython", "The server runs, but the AI program is missing: press Check and turn on.", "Сервер работает, но программы ИИ нет: нажмите «Проверить и включить».");
            A("ai.run.realmoff", "The server setting is off: press Check and turn on.", "Настройка сервера выключена: нажмите «Проверить и включить».");
            // One slot for a size in GB. The sizes written as numbers are literal text.
            A("ai.download", "Turning it on downloads what is missing: Ollama (about 1 GB, ollama.com), the model ({0} GB) and a small Python (about 11 MB, python.org). All free.",
                "При включении скачивается то, чего нет: Ollama (около 1 ГБ, ollama.com), модель ({0} ГБ) и небольшой Python (около 11 МБ, python.org). Всё бесплатно.");
            A("ai.kept", "The setting is kept: AI bots start with the server until you turn them off.", "Настройка сохраняется: ИИ-боты запускаются с сервером, пока вы их не выключите.");
            A("ai.local", "Everything runs on this PC: nothing you say to bots is sent anywhere. Ollama runs only while the server runs.",
                "Всё работает на этом компьютере: ваши сообщения ботам никуда не отправляются. Ollama работает, только пока работает сервер.");
            // One slot.
            A("ai.later", "Note: {0} set these lines too and was read later; its lines are turned off now, a copy is kept as .bak.", "Внимание: {0} тоже задавал эти строки и читался позже; его строки теперь выключены, копия сохранена как .bak.");
            A("ai.guide", "Guide: what you can ask bots, model licences, doing it by hand", "Справка: о чём просить ботов, лицензии моделей, ручная настройка");
            // Step texts; only ai.step.model and ai.step.remove take a slot.
            A("ai.step.check", "Looking for Ollama...", "Поиск Ollama...");
            A("ai.step.download", "Downloading Ollama...", "Скачивание Ollama...");
            A("ai.step.install", "Installing Ollama (a minute or two)...", "Установка Ollama (минута-две)...");
            A("ai.step.starting", "Starting Ollama...", "Запуск Ollama...");
            A("ai.step.model", "Downloading the model {0}...", "Скачивание модели {0}...");
            A("ai.step.python", "Downloading Python for the AI program...", "Скачивание Python для программы ИИ...");
            A("ai.step.verify", "Checking the download...", "Проверка загрузки...");
            A("ai.step.saving", "Saving the server setting...", "Сохранение настройки сервера...");
            A("ai.step.remove", "Removing {0}...", "Удаление {0}...");
            // Two slots. Numbers are formatted with the current culture, so T("ai.mb", 1.5, 3) on
            // a thread with a Russian culture gives "1,5 из 3 МБ".
            A("ai.mb", "{0} of {1} MB", "{0} из {1} МБ");
            // Four slots with {3} written first. Example: T("ai.retry", 2, 5, 10, "timeout")
            // returns "Download stopped (timeout): trying again (2 of 5) in 10 s...". With three
            // arguments, string.Format throws on {3} and T returns the raw text.
            A("ai.retry", "Download stopped ({3}): trying again ({0} of {1}) in {2} s...", "Загрузка прервалась ({3}): новая попытка ({0} из {1}) через {2} с...");
            // Two slots.
            A("ai.short", "the connection closed at {0} of {1} MB", "соединение закрылось на {0} из {1} МБ");
            // One slot in parentheses; ai.err.unsigned below has no slots and starts in lower
            // case.
            A("ai.err.signed", "The downloaded Ollama installer is not signed by Ollama ({0}), so it was not run and was deleted. Press the button again, or install Ollama yourself from ollama.com.",
                "Скачанный установщик Ollama не подписан Ollama ({0}), поэтому он не запущен и удалён. Нажмите кнопку ещё раз или установите Ollama сами с ollama.com.");
            A("ai.err.unsigned", "no valid signature", "нет действительной подписи");
            A("ai.needrepack", "This launcher is not in the WoW Forever folder, so it has no server here to set up. Open QuadeVelLauncher.exe in the main WoW Forever folder (the one with the repack folder) to turn AI bots on.",
                "Этот лаунчер не в папке WoW Forever, и сервера для настройки здесь нет. Откройте QuadeVelLauncher.exe в основной папке WoW Forever (где есть папка repack), чтобы включить ИИ-ботов.");
            // ai.done.on takes two slots; ai.done.off and ai.done.removed take none.
            A("ai.done.on", "AI bots are on: {0} ({1}).", "ИИ-боты включены: {0} ({1}).");
            A("ai.done.off", "AI bots are off.", "ИИ-боты выключены.");
            A("ai.done.removed", "AI bots are off and the models are removed. Ollama itself stays installed (Windows Settings, Apps removes it).",
                "ИИ-боты выключены, модели удалены. Сама Ollama остаётся установленной (удалить: Параметры Windows, «Приложения»).");
            A("ai.done.next", "It takes effect when the server starts.", "Заработает при запуске сервера.");
            A("ai.done.next.restart", "It takes effect when the server restarts.", "Заработает после перезапуска сервера.");
            // Yes/no questions with no slots.
            A("ai.ask.restart", "The server is running. Restart it now so the bots use this? Players in the game are disconnected for about a minute.", "Сервер работает. Перезапустить его сейчас, чтобы боты это применили? Игроки в игре будут отключены примерно на минуту.");
            A("ai.ask.remove", "Turn AI bots off and remove the downloaded models and Python to free disk space?", "Выключить ИИ-ботов и удалить скачанные модели и Python, чтобы освободить место на диске?");
            A("ai.ask.cancel", "An AI bots download is running. Stop it and close? What is downloaded so far is kept.", "Идёт загрузка для ИИ-ботов. Остановить и закрыть? Уже скачанное сохраняется.");
            A("ai.cancelled", "Stopped. Press the button again to continue; finished downloads are kept.", "Остановлено. Нажмите кнопку ещё раз, чтобы продолжить; уже скачанное сохраняется.");
            // ai.err.install takes one slot; ai.err.noserve none.
            A("ai.err.noserve", "Ollama is installed but does not answer. Start Ollama from the Start menu and try again.", "Ollama установлена, но не отвечает. Запустите Ollama из меню «Пуск» и попробуйте снова.");
            A("ai.err.install", "Ollama's installer did not finish (code {0}). You can install it from ollama.com yourself, then press the button again.", "Установщик Ollama не завершился (код {0}). Установите её сами с ollama.com и нажмите кнопку ещё раз.");
            // One slot after a colon.
            A("chat.err.pull", "The model download failed: {0}", "Не удалось скачать модель: {0}");
            // Four slots in order. Example: T("chat.retry", "reset", 5, 1, 3) returns "The
            // connection broke off (reset). Trying again in 5 s (try 1 of 3)...".
            A("chat.retry", "The connection broke off ({0}). Trying again in {1} s (try {2} of {3})...", "Связь прервалась ({0}). Повтор через {1} с (попытка {2} из {3})...");
            // chat.err.download puts {0} straight before "Press", so an inserted text needs its
            // own final punctuation; chat.err.short below ends with a full stop.
            A("chat.err.download", "Ollama could not be downloaded: {0} Press the button again later; it carries on where it stopped.", "Не удалось скачать Ollama: {0} Нажмите кнопку ещё раз позже; загрузка продолжится с того места.");
            A("chat.err.short", "the download stopped at {0} of {1} MB.", "загрузка остановилась на {0} из {1} МБ.");
            // No slots; the model name inside is literal text.
            A("chat.ask.remove", "Remove the downloaded llama3.2 models to free disk space? Bot chat is switched off too.", "Удалить скачанные модели llama3.2, чтобы освободить место на диске? Чат ботов тоже будет выключен.");
            A("chat.ask.cancel", "Stop now? What is downloaded so far is kept.", "Остановить? Уже скачанное сохраняется.");
            // Two slots.
            A("ai.err.pull", "The model {0} could not be downloaded: {1}. A newer Ollama may be needed (ollama.com).", "Не удалось скачать модель {0}: {1}. Возможно, нужна более новая Ollama (ollama.com).");
            // One slot in parentheses.
            A("ai.err.python", "Python could not be set up ({0}). Check the internet connection and press the button again.", "Не удалось установить Python ({0}). Проверьте подключение к интернету и нажмите кнопку ещё раз.");

            // -- Host for friends (the beta) --
            A("btn.host", "Host for friends", "Игра с друзьями");
            A("btn.hostset", "Host for friends...", "Игра с друзьями...");
            A("set.host.on", "On: friends can join \"{0}\"", "Включён: «{0}»");
            A("host.start", "Start the server on the Server tab: friends can join while it runs.", "Запустите сервер на вкладке «Сервер»: друзья могут заходить, пока он работает.");
            A("set.host.off", "Off: only this PC plays here", "Выключен: играть можете только вы");
            A("set.host.needinstall", "Finish the install (Install.cmd) to host", "Завершите установку (Install.cmd)");
            // Long help texts; host.needfiles contains "repack\\HostForOthers.ps1", an escaped
            // backslash that shows as one.
            A("host.needinstall", "Host for friends needs this PC's own server, and its install has not finished. Run Install.cmd in the main folder and let it finish; then Host for friends works here.",
                "Для игры с друзьями нужен собственный сервер на этом ПК, а его установка не завершена. Запустите Install.cmd в главной папке и дождитесь окончания; после этого игра с друзьями заработает.");
            A("host.needfiles", "Host for friends needs the repack's files next to the launcher (repack\\HostForOthers.ps1 is missing). Open QuadeVelLauncher.exe from the main repack folder, or unpack the whole zip again.",
                "Для игры с друзьями нужны файлы репака рядом с лаунчером (нет repack\\HostForOthers.ps1). Откройте QuadeVelLauncher.exe из главной папки репака или распакуйте весь архив заново.");
            // No slots.
            A("info.code", "Friends can join: Host for friends shows the code", "Друзья могут зайти: код в окне «Игра с друзьями»");
            A("host.title", "Host for friends (beta)", "Игра с друзьями (бета)");
            A("host.state.off", "Only this PC can play on your server", "Сейчас играть на сервере можете только вы");
            // One slot in quotes.
            A("host.state.on", "Friends can join \"{0}\"", "Друзья могут зайти на «{0}»");
            A("host.name", "My server name (your friends see it in their launcher)", "Название вашего сервера (будет видно друзьям при подключении)");
            A("host.name.note", "Change it any time; the code changes with it.", "При смене названия код обновится автоматически.");
            // No slots. The Russian half is longer than the English and not a word-for-word match;
            // T does not compare the two.
            A("host.what", "Turn this on and your launcher makes a join code. Send the code to a friend: they paste it into Join a friend in their launcher and are on your server, no files or settings to swap. Off puts everything back.",
                "Нажмите «Включить», чтобы получить код доступа. Отправьте этот код другу: ему достаточно нажать «Подключиться к другу» в своём лаунчере и вставить его, чтобы сразу зайти на сервер — никаких файлов и сложных настроек! При нажатии на кнопку «Выключить» доступ для других игроков на вашем сервере будет закрыт.");
            // No slots.
            A("host.code", "Join code: send it to your friends (Discord, a message)", "Код для входа: отправьте его друзьям (Discord, сообщение)");
            A("host.copy", "Copy", "Копировать");
            A("host.copied", "The code is copied. Paste it into a message to your friend.", "Код скопирован. Вставьте его в сообщение другу.");
            // Two slots.
            A("host.where", "Internet address {0}, home network {1}", "Адрес в интернете {0}, в домашней сети {1}");
            A("host.on", "Turn on", "Включить");
            A("host.off", "Turn off", "Выключить");
            // The port numbers here are part of the literal text, not slots.
            A("host.safety", "Friends get only the game ports of this PC (1119, 8081, 8085); the database stays closed and your certificate's private key never leaves this PC. The code holds your internet address: give it only to people you trust.",
                "Когда вы открываете доступ друзьям, подключение разрешается только к игровым портам этого ПК (1119, 8081, 8085). База данных сервера остаётся закрытой, а приватные ключи безопасности хранятся исключительно на вашем компьютере. Внимание: сгенерированный код содержит ваш IP-адрес, отправляйте его только тем, кому доверяете!");
            A("host.accounts", "Each friend needs an account on your server: Server tab, Create account. Give the code only to people you trust.",
                "Каждому другу нужна учётная запись на вашем сервере: вкладка «Сервер», «Создать аккаунт». Давайте код только тем, кому доверяете.");
            // Joined by \n\n into three paragraphs; no slots.
            A("host.ask.on", "Let friends join this server?\n\nThe login and world ports (TCP 1119, 8081, 8085) of this PC are opened to the internet: in Windows Firewall, and in your router when it allows that. The database stays closed. Windows asks for permission once.\n\nOnly give the code to people you trust. Turn it off here any time.",
                "Разрешить друзьям заходить на этот сервер?\n\nПорты входа и мира (TCP 1119, 8081, 8085) этого ПК откроются в интернет: в брандмауэре Windows и в роутере, если он это позволяет. База данных остаётся закрытой. Windows один раз попросит разрешение.\n\nДавайте код только тем, кому доверяете. Выключить можно здесь в любой момент.");
            // Step texts with no slots.
            A("host.step.script", "Setting up the server for friends (Windows asks for permission)...", "Настраиваю сервер для друзей (Windows попросит разрешение)...");
            A("host.step.router", "Asking your router to open the ports...", "Прошу роутер открыть порты...");
            A("host.step.address", "Checking your internet address...", "Проверяю интернет-адрес...");
            A("host.done.on", "Done: send the code to your friends", "Готово: отправьте код друзьям");
            A("host.done.off", "Done: only this PC can play on the server again. The ports are closed again.", "Готово: играть на сервере снова можете только вы. Порты снова закрыты.");
            // host.err.script takes one slot; host.failed and host.err.nocode take none, and
            // host.err.nocode contains an escaped backslash.
            A("host.failed", "That did not work", "Не получилось");
            A("host.err.script", "The setup stopped: {0}", "Настройка остановилась: {0}");
            A("host.err.nocode", "No code could be made: the internet address or certs\\ca.pem is missing.", "Код не создан: нет интернет-адреса или certs\\ca.pem.");
            A("host.router.ok", "Your router opened the ports by itself. Friends on the internet and in your home network can join.", "Роутер сам открыл порты. Друзья из интернета и из вашей домашней сети могут зайти.");
            // One slot.
            A("host.router.manual", "Your router did not open the ports by itself. Friends in your home network can join now; for friends on the internet forward TCP 1119, 8081 and 8085 to {0} in your router (Port forwarding / Virtual server).",
                "Роутер не открыл порты сам. Друзья из вашей домашней сети уже могут зайти; для друзей из интернета перенаправьте в роутере TCP 1119, 8081 и 8085 на {0} (Port forwarding / Виртуальный сервер).");
            // No slots.
            A("host.cgnat", "Your internet provider shares one internet address between many homes (CGNAT), so friends on the internet cannot reach this PC. Friends in your home network can join. For others: Turn off, Turn on again and pick Radmin VPN / ZeroTier.",
                "Провайдер даёт один интернет-адрес на много квартир (CGNAT), поэтому друзья из интернета не достучатся до этого ПК. Друзья из вашей домашней сети могут зайти. Для остальных: выключите, снова включите и выберите Radmin VPN / ZeroTier.");
            A("host.newaddress", "Your internet address changed since last time, so the code changed too. Send your friends the new one.",
                "Ваш интернет-адрес изменился, поэтому код тоже изменился. Отправьте друзьям новый.");
            // No slots.
            A("host.restart", "The server restarts when you close this window, so it uses the new settings.",
                "Сервер перезапустится, когда вы закроете это окно, чтобы применить новые настройки.");
            // Describes three answers by the words Yes, No and Cancel, in three \n\n-separated
            // paragraphs; the text has no slots.
            A("host.ask.way", "How do you want friends to reach your server?\n\nYes: Cloudflare tunnel (recommended). Nothing to set up in your router; a new code each time you turn it on.\n\nNo: port forwarding. Your router has to forward TCP 1119, 8081 and 8085 to this PC.\n\nCancel: do nothing.",
                "Как друзья будут подключаться к вашему серверу?\n\nДа: туннель Cloudflare (рекомендуется). Роутер настраивать не нужно; при каждом включении новый код.\n\nНет: проброс портов. Роутер должен пробрасывать TCP 1119, 8081 и 8085 на этот ПК.\n\nОтмена: ничего не делать.");
            A("host.ask.way.tunnelonly", "Friends will reach your server through a Cloudflare tunnel (nothing to set up in your router; a new code each time you turn it on).\n\nPress OK to continue.",
                "Друзья подключатся к вашему серверу через туннель Cloudflare (роутер настраивать не нужно; при каждом включении новый код).\n\nНажмите OK, чтобы продолжить.");
            // The host.way.N keys carry the number inside the key string; each has a matching
            // .note key.
            A("host.way.title", "How do friends reach your server?", "Как друзья подключатся к вашему серверу?");
            A("host.way.0", "Cloudflare tunnel", "Туннель Cloudflare");
            A("host.way.0.note", "Nothing to set up. A new code each time you turn it on. Does not work well in Russia (Cloudflare is slowed down there).",
                "Ничего настраивать не нужно. При каждом включении новый код. В России работает плохо (там замедляют Cloudflare).");
            A("host.way.1", "Radmin VPN / ZeroTier", "Radmin VPN / ZeroTier");
            A("host.way.1.note", "You and your friends join the same network in Radmin VPN (or ZeroTier, Tailscale). No router setup, no Cloudflare.",
                "Вы и друзья заходите в одну сеть в Radmin VPN (или ZeroTier, Tailscale). Без настройки роутера и без Cloudflare.");
            A("host.way.2", "Port forwarding", "Проброс портов");
            A("host.way.2.note", "Your router forwards TCP 1119, 8081 and 8085 to this PC. Fastest, but needs a real internet address (no CGNAT).",
                "Роутер пробрасывает TCP 1119, 8081 и 8085 на этот ПК. Быстрее всего, но нужен настоящий интернет-адрес (без CGNAT).");
            // No slots.
            A("host.way.ru", "Friends in Russia: pick Radmin VPN or port forwarding.",
                "Друзья в России: выбирайте Radmin VPN или проброс портов.");
            // Short captions.
            A("host.way.cancel", "Cancel", "Отмена");
            A("host.mode.other", "Other ways...", "Другие способы...");
            // No slots; one long sentence set.
            A("host.what.all", "Turn this on and your launcher makes one join code for every way in: your home network, Radmin VPN / ZeroTier when it is on, your internet address (the router ports) and a Cloudflare tunnel as a backup. Your friend pastes the code into Join a friend; their launcher uses the first way that gets through.",
                "Включите, и лаунчер сделает один код сразу для всех способов: домашняя сеть, Radmin VPN / ZeroTier (если включён), ваш интернет-адрес (порты роутера) и запасной туннель Cloudflare. Друг вставляет код в «Подключиться к другу»; его лаунчер выберет первый способ, который сработает.");
            // Three paragraphs split by \n\n; no slots.
            A("host.ask.all", "Let friends join this server?\n\nThe login and world ports (TCP 1119, 8081, 8085) of this PC are opened: in Windows Firewall, and in your router when it allows that. A Cloudflare tunnel is opened too, as a backup. The database stays closed. Windows asks for permission once.\n\nOnly give the code to people you trust. Turn it off here any time.",
                "Разрешить друзьям заходить на этот сервер?\n\nПорты входа и мира (TCP 1119, 8081, 8085) этого ПК откроются: в брандмауэре Windows и в роутере, если он это позволяет. Также откроется запасной туннель Cloudflare. База данных остаётся закрытой. Windows один раз попросит разрешение.\n\nДавайте код только тем, кому доверяете. Выключить можно здесь в любой момент.");
            A("host.all.router.ok", "Router: ports opened.", "Роутер: порты открыты.");
            // host.all.router.manual takes one slot; host.all.router.ok and host.all.cgnat none.
            A("host.all.router.manual", "Router: ports not opened by itself (forward TCP 1119, 8081, 8085 to {0} for the direct way).", "Роутер: порты сам не открыл (для прямого способа пробросьте TCP 1119, 8081, 8085 на {0}).");
            A("host.all.cgnat", "Your provider shares one internet address (CGNAT): no direct way from the internet.", "Провайдер даёт один адрес на многих (CGNAT): напрямую из интернета не зайти.");
            // One slot.
            A("host.all.vpn", "{0}: on, friends in your network get in through it.", "{0}: включён, друзья из вашей сети зайдут через него.");
            // No slots.
            A("host.all.novpn", "Friends in Russia who cannot get in: both install Radmin VPN, join one network, then Turn off and on here.",
                "Если друг из России не заходит: поставьте оба Radmin VPN, войдите в одну сеть, затем выключите и включите здесь.");
            // One slot in parentheses; host.all.blocked below is a lower-case fragment with no
            // final full stop.
            A("host.all.tunnel.no", "Cloudflare backup: off ({0}).", "Запасной Cloudflare: выключен ({0}).");
            A("host.all.blocked", "cannot be reached from here", "недоступен отсюда");
            A("host.where.cf", "Cloudflare backup", "запасной Cloudflare");
            // Two slots, followed by a blank line and fixed advice.
            A("join.err.allways", "No way to {0} got through: {1}\n\nIf you are in Russia (or behind a strict network): you and your friend both install Radmin VPN (free, radmin-vpn.com) and join the same network. Your friend turns hosting off and on and sends you the new code.",
                "Ни один способ подключиться к {0} не сработал: {1}\n\nЕсли вы в России (или в строгой сети): установите оба Radmin VPN (бесплатно, radmin-vpn.com) и войдите в одну сеть. Друг выключает и снова включает доступ и присылает вам новый код.");
            // No slots.
            A("host.vpn.none", "No Radmin VPN, ZeroTier, Tailscale or Hamachi network is on on this PC.\n\nInstall Radmin VPN (free, radmin-vpn.com), create a network, give your friends its name and password, and wait until it says you are connected. Then press Turn on again.",
                "На этом ПК не включена сеть Radmin VPN, ZeroTier, Tailscale или Hamachi.\n\nУстановите Radmin VPN (бесплатно, radmin-vpn.com), создайте сеть, дайте друзьям её имя и пароль и дождитесь подключения. Потом снова нажмите «Включить».");
            // Two slots; {0} appears four times in each language and every occurrence gets the
            // first argument.
            A("host.vpn.ask", "Let friends join this server through {0}?\n\nFriends reach this PC at {1} in {0}. The login and world ports (TCP 1119, 8081, 8085) are allowed in Windows Firewall (Windows asks for permission once); the database stays closed. Nothing changes in your router.\n\nYour friends must be in the same {0} network.",
                "Разрешить друзьям заходить на этот сервер через {0}?\n\nДрузья подключаются к этому ПК по адресу {1} в {0}. Порты входа и мира (TCP 1119, 8081, 8085) разрешаются в брандмауэре Windows (Windows один раз попросит разрешение); база данных остаётся закрытой. В роутере ничего не меняется.\n\nДрузья должны быть в той же сети {0}.");
            // One slot; host.where.vpn takes two.
            A("host.vpn.ok", "Friends in your {0} network can join now with the code.", "Друзья из вашей сети {0} уже могут зайти с этим кодом.");
            A("host.where.vpn", "Shared network address {0}, home network {1}", "Адрес в общей сети {0}, в домашней сети {1}");
            // No slots.
            A("host.what.vpn", "Turn this on and your launcher makes a join code with this PC's Radmin VPN / ZeroTier address. Friends in the same network paste it into Join a friend and are on your server. No router setup and no Cloudflare.", "Включите, и лаунчер создаст код с адресом этого ПК в Radmin VPN / ZeroTier. Друзья из той же сети вставляют его в «Подключиться к другу» и сразу попадают на ваш сервер. Без настройки роутера и без Cloudflare.");
            A("host.safety.vpn", "Only people in your Radmin VPN / ZeroTier network can reach the game ports (1119, 8081, 8085); the database stays closed and your certificate's private key never leaves this PC. Give the code only to people you trust.", "Игровые порты (1119, 8081, 8085) доступны только участникам вашей сети Radmin VPN / ZeroTier; база данных остаётся закрытой, а приватный ключ сертификата не покидает этот ПК. Давайте код только тем, кому доверяете.");
            A("host.mode.direct", "Port forwarding", "Проброс портов");
            A("host.mode.note", "Port forwarding: for a router that forwards TCP 1119, 8081 and 8085 to this PC. Press it again for the tunnel (no router setup).", "Проброс портов: для роутера, который перенаправляет TCP 1119, 8081 и 8085 на этот ПК. Нажмите ещё раз для туннеля (без настройки роутера).");
            // Fixed explanations with no slots.
            A("tunnel.what", "Turn this on and your launcher opens a tunnel through Cloudflare and makes a join code. Send the code to a friend: they paste it into Join a friend and are on your server. Nothing to set up in your router.", "Включите, и лаунчер откроет туннель через Cloudflare и создаст код для входа. Отправьте код другу: он вставит его в «Подключиться к другу» и окажется на вашем сервере. В роутере ничего настраивать не нужно.");
            A("tunnel.safety", "The tunnel goes out from this PC to Cloudflare, so no port is opened in your router or firewall and your home address is not in the code. Friends reach only the game ports; the database stays closed.", "Туннель идёт с этого ПК к Cloudflare, поэтому в роутере и брандмауэре ничего не открывается, а вашего домашнего адреса нет в коде. Друзья получают только игровые порты; база данных остаётся закрытой.");
            // No slots; the program name and size are literal.
            A("tunnel.ask.on", "Let friends join this server?\n\nYour launcher starts Cloudflare's free tunnel program (cloudflared, downloaded once, about 55 MB). It connects out to Cloudflare, so your router and firewall stay closed. It runs only while hosting is on.\n\nThe code changes each time you turn this on. Only give it to people you trust.",
                "Разрешить друзьям заходить на этот сервер?\n\nЛаунчер запустит бесплатную программу туннеля Cloudflare (cloudflared, скачивается один раз, около 55 МБ). Она подключается к Cloudflare сама, поэтому роутер и брандмауэр остаются закрытыми. Она работает, только пока сервер открыт для друзей.\n\nКод меняется при каждом включении. Давайте его только тем, кому доверяете.");
            // One slot followed by a percent sign. Example: T("tunnel.step.download", 40) returns
            // "Downloading the tunnel program (once, about 55 MB): 40%".
            A("tunnel.step.download", "Downloading the tunnel program (once, about 55 MB): {0}%", "Скачиваю программу туннеля (один раз, около 55 МБ): {0}%");
            A("tunnel.step.open", "Opening the tunnel...", "Открываю туннель...");
            A("tunnel.step.close", "Closing the tunnel...", "Закрываю туннель...");
            // No slots.
            A("tunnel.ok", "The tunnel is open. Friends anywhere can join while this PC and the server run.", "Туннель открыт. Друзья откуда угодно могут заходить, пока этот ПК и сервер работают.");
            A("tunnel.done.off", "Done: the tunnel is closed and only this PC can play on the server again.", "Готово: туннель закрыт, на сервере снова может играть только этот ПК.");
            // One slot.
            A("tunnel.where", "Through Cloudflare: {0} (your home address stays hidden)", "Через Cloudflare: {0} (ваш домашний адрес скрыт)");
            A("tunnel.newcode", "The tunnel had to reconnect and got a new name, so the code changed. Send your friends the new one.", "Туннель переподключился и получил новое имя, поэтому код изменился. Отправьте друзьям новый.");
            // tunnel.err.download takes one slot; the others here take none.
            A("tunnel.err.ended", "The tunnel closed by itself. Press Turn on to open a new one.", "Туннель закрылся сам. Нажмите «Включить», чтобы открыть новый.");
            A("tunnel.err.download", "The tunnel program could not be downloaded ({0}). Check your internet connection and try again.", "Не удалось скачать программу туннеля ({0}). Проверьте интернет и попробуйте снова.");
            A("tunnel.err.gaveup", "Cloudflare did not keep the tunnel open after several tries. Try again later, or use Port forwarding.", "Cloudflare не удержал туннель после нескольких попыток. Попробуйте позже или используйте проброс портов.");
            A("tunnel.step.check", "Checking that Cloudflare can be reached...", "Проверяю, доступен ли Cloudflare...");
            A("tunnel.err.blocked", "Cloudflare tunnels cannot be reached from your network (it may be blocked where you are). Press Turn on and pick Radmin VPN / ZeroTier or port forwarding instead.", "Туннели Cloudflare недоступны из вашей сети (возможно, они заблокированы в вашей стране). Нажмите «Включить» и выберите Radmin VPN / ZeroTier или проброс портов.");
            A("tunnel.err.noname", "Cloudflare gave no tunnel name within a minute. Check your internet connection and try again.", "Cloudflare не выдал имя туннеля за минуту. Проверьте интернет и попробуйте снова.");
            // One slot for a port number.
            A("tunnel.err.port", "Port {0} on this PC is already in use, so your friend's server cannot be reached through it. Close the program that uses it.", "Порт {0} на этом ПК уже занят, поэтому сервер друга через него недоступен. Закройте программу, которая его использует.");
            // Two slots, with {1} written twice in each language.
            A("tunnel.err.portby", "Port {0} on this PC is already used by {1}, so your friend's server cannot be reached through it. Close {1} (or stop it in Task Manager, Details tab) and press Play again.", "Порт {0} на этом ПК уже занят программой {1}, поэтому сервер друга через него недоступен. Закройте {1} (или завершите её в Диспетчере задач, вкладка «Подробности») и снова нажмите «Играть».");
            // One slot; the two commands in the text are literal words separated by three spaces
            // on each side of "then".
            A("tunnel.err.portreserved", "Windows keeps port {0} for itself right now (Hyper-V, WSL or Docker reserve ports, and that can change after a restart or a Windows update), so no program can use it. Fix: right-click Start, open Terminal (Admin) and run these two lines: net stop winnat   then   net start winnat. Then press Play again.", "Windows сейчас держит порт {0} за собой (Hyper-V, WSL или Docker резервируют порты, и это может измениться после перезагрузки или обновления Windows), поэтому ни одна программа не может его занять. Решение: правой кнопкой по «Пуск», откройте «Терминал (Администратор)» и выполните две строки: net stop winnat   затем   net start winnat. Потом снова нажмите «Играть».");
            // One slot each.
            A("tunnel.err.noanswer", "{0}'s tunnel does not answer. Is hosting still on? The code changes each time your friend turns hosting on: ask for the current one.", "Туннель {0} не отвечает. Сервер друга всё ещё открыт? Код меняется при каждом включении: попросите у друга текущий.");
            A("tunnel.err.serveroff", "{0}'s tunnel is open but their server is not running. Ask them to start it.", "Туннель {0} открыт, но сервер друга не запущен. Попросите его запустить сервер.");
            // Two slots.
            A("tunnel.err.ports", "{0}'s server runs only in part: port {1} does not answer yet. Wait a minute and press Join again.", "Сервер {0} работает не полностью: порт {1} пока не отвечает. Подождите минуту и снова нажмите «Подключиться».");
            // One slot used twice inside escaped straight quotes in English and «» in Russian.
            A("tunnel.ask.stopown", "Your own server uses the same game ports as the way to \"{0}\". Stop your own server and play on \"{0}\"?", "Ваш сервер занимает те же игровые порты, что нужны для «{0}». Остановить ваш сервер и играть на «{0}»?");
            // Start-page texts with no slots.
            A("start.title", "Welcome", "Добро пожаловать");
            A("start.head", "How do you want to play?", "Как вы хотите играть?");
            A("start.install", "Install the repack", "Установить репак");
            A("start.install.what", "Your own server with bots on this PC. Sets up the server and reads the maps from your WoW Forever client (20 to 40 minutes, Windows asks for permission once).", "Свой сервер с ботами на этом ПК. Устанавливает сервер и читает карты из вашего клиента WoW Forever (20-40 минут, Windows один раз попросит разрешение).");
            A("start.install.download", "Your own server with bots on this PC. This download is the launcher only: the button opens the download page of the full repack.", "Свой сервер с ботами на этом ПК. Здесь только лаунчер: кнопка откроет страницу загрузки полного репака.");
            A("start.join", "Join a friend's server", "Сервер друга");
            A("start.join.what", "Nothing is installed. Paste the join code your friend sent you and play on their server.", "Ничего не устанавливается. Вставьте код, который прислал друг, и играйте на его сервере.");
            A("start.own", "Use my own server", "Свой собранный сервер");
            A("start.own.what", "Nothing is installed. For a server you built and run yourself, on this PC or another one: the launcher only connects your game to it.", "Ничего не устанавливается. Для сервера, который вы собрали и запускаете сами, на этом ПК или другом: лаунчер только подключает к нему игру.");
            // No slots; contains escaped quotes, \n\n and "repack\\JOIN-A-FRIEND.md", which shows
            // with one backslash.
            A("start.own.next", "\"This PC (own server)\" is picked for a server on this PC. For a server on another PC press Add... on the Server tab.\n\nThe game checks your server's certificate: trust your server's ca.pem once on this PC (repack\\JOIN-A-FRIEND.md in the source, step 1). Start your server yourself, then press PLAY NOW.", "Для сервера на этом ПК выбран «This PC (own server)». Для сервера на другом ПК нажмите Add... на вкладке «Сервер».\n\nИгра проверяет сертификат сервера: один раз добавьте ca.pem вашего сервера в доверенные на этом ПК (repack\\JOIN-A-FRIEND.md в исходниках, шаг 1). Запустите сервер сами, затем нажмите ИГРАТЬ.");
            // No slots.
            A("start.own.start", "This launcher connects to a server you run yourself, so it does not start one. Start your worldserver and bnetserver, then press PLAY NOW.", "Этот лаунчер подключается к серверу, который вы запускаете сами, поэтому он не запускает сервер. Запустите worldserver и bnetserver, затем нажмите ИГРАТЬ.");
            A("start.join.start", "This launcher only joins friends' servers, so there is no server here to start.", "Этот лаунчер только подключается к серверам друзей, своего сервера здесь нет.");
            A("start.getrepack", "For your own server with bots, download the full repack. Open its download page now?", "Для своего сервера с ботами скачайте полный репак. Открыть страницу загрузки?");
            A("start.askinstall", "Install the repack now? It sets up your own server with bots on this PC (20 to 40 minutes, Windows asks for permission once).", "Установить репак сейчас? Он настроит свой сервер с ботами на этом ПК (20-40 минут, Windows один раз попросит разрешение).");
            // One slot.
            A("moved.status", "This folder was moved (it was installed in {0}). Please run Install.cmd once.", "Эту папку перенесли (установка была в {0}). Пожалуйста, один раз запустите Install.cmd.");
            // Two slots across joined constants split by \n\n; {0} and {1} each appear once in
            // both languages.
            A("moved.ask", "This folder was moved. It was installed in {0} and is now in {1}.\n\n"
                + "Please run Install.cmd once in this folder. It keeps your characters and bots, and puts the new place into the server settings, the shortcuts and the certificate the game checks. Until then the server does not start.\n\nRun it now? (Windows asks for permission once.)",
                "Эту папку перенесли. Установка была в {0}, сейчас папка в {1}.\n\n"
                + "Пожалуйста, один раз запустите Install.cmd в этой папке. Ваши персонажи и боты сохранятся, а новое место будет записано в настройки сервера, ярлыки и сертификат, который проверяет игра. До этого сервер не запустится.\n\nЗапустить сейчас? (Windows один раз попросит разрешение.)");

            // Join window texts with no slots.
            A("join.title", "Join a friend", "Подключиться к другу");
            A("join.head", "Paste your friend's join code", "Вставьте код друга");
            A("join.what", "Your friend's launcher shows the code under Settings, Host for friends. It finds their server and sets up everything here.", "Лаунчер друга показывает код в «Настройки», «Игра с друзьями». По нему лаунчер найдёт сервер и всё настроит сам.");
            A("join.go", "Join", "Подключиться");
            A("join.play", "Done", "Готово");
            A("join.manual", "Type the details by hand...", "Ввести данные вручную...");
            // No slots.
            A("join.safety", "Your friend's server certificate is checked against the code and trusted only for names under actual.battle.net, so it cannot vouch for any other website. Removing the server later removes the certificate too.", "Сертификат сервера друга сверяется с кодом и принимается только для имён в actual.battle.net, поэтому он не может подтверждать никакие другие сайты. Если позже удалить сервер, сертификат тоже удалится.");
            // Help texts with no slots that quote the Browse... and PLAY NOW captions.
            A("join.nogame", "Your WoW Forever game was not found on this PC. Close this window, open Settings and press Browse... to choose the game folder (the one with _forever_ in it), then press PLAY NOW. Log in with the account your friend made for you.", "Игра WoW Forever на этом ПК не найдена. Закройте это окно, откройте «Настройки» и нажмите «Обзор...», чтобы выбрать папку игры (в ней есть папка _forever_), затем нажмите «ИГРАТЬ». Входите с учётной записью, которую создал для вас друг.");
            A("join.account", "Log in with the account your friend made for you on their server. Press PLAY NOW with the server picked on the right.", "Входите с учётной записью, которую друг создал вам на своём сервере. Выберите сервер справа и нажмите «ИГРАТЬ».");
            // One slot each; join.step.ports and join.step.trust take none.
            A("join.step.find", "Looking for {0}...", "Ищу {0}...");
            A("join.step.ports", "Checking the game ports...", "Проверяю игровые порты...");
            A("join.step.trust", "Trusting your friend's certificate (Windows asks for permission)...", "Добавляю сертификат друга (Windows попросит разрешение)...");
            // One slot in quotes.
            A("join.done", "\"{0}\" is added and picked", "«{0}» добавлен и выбран");
            A("join.failed", "Could not join", "Не удалось подключиться");
            // No slots; the prefix "WFB-" appears in both halves as literal text.
            A("join.err.code", "That is not a join code. It starts with WFB- and comes from your friend's launcher (Settings, Host for friends).", "Это не код для входа. Он начинается с WFB- и берётся из лаунчера друга («Настройки», «Игра с друзьями»).");
            A("join.err.address", "That looks like an address, not a join code. Use Type the details by hand for an address.", "Это похоже на адрес, а не на код. Для адреса нажмите «Ввести данные вручную».");
            // Two slots.
            A("join.err.noanswer", "{0} does not answer at {1}. Is their server running and hosting turned on? If they are not in your home network, their router must forward TCP 1119, 8081 and 8085 to their PC.", "{0} не отвечает по адресу {1}. Сервер друга запущен и открыт для друзей? Если друг не в вашей домашней сети, его роутер должен перенаправлять TCP 1119, 8081 и 8085 на его ПК.");
            // One slot.
            A("join.err.ports", "The login answers but port {0} does not: your friend's firewall or router lets only part of the game in.", "Вход отвечает, а порт {0} нет: брандмауэр или роутер друга пропускает игру только частично.");
            // One slot after a colon.
            A("join.err.cert", "Your friend's server certificate was not accepted: {0}", "Сертификат сервера друга не принят: {0}");
            // These start in lower case and end without a full stop, so alone they are not full
            // sentences; join.err.cert just above ends in a {0} slot after a colon.
            A("join.err.nochain", "the server sent no certificate authority", "сервер не прислал центр сертификации");
            A("join.err.otherca", "it is not the one in the code (an old code, or another server at that address)", "это не тот, что в коде (старый код или другой сервер по этому адресу)");
            A("join.err.badcert", "it could not be read", "его не удалось прочитать");
            A("join.err.notca", "it is not a certificate authority", "это не центр сертификации");
            A("join.err.unlimited", "it is not limited to actual.battle.net, so it is never trusted", "он не ограничен actual.battle.net, поэтому ему не доверяют");
            A("join.err.notsigned", "the server certificate is not signed by it", "сертификат сервера подписан не им");
            A("join.err.leafname", "the server's name is not under actual.battle.net", "имя сервера не в actual.battle.net");
            // No slots.
            A("join.err.declined", "The certificate was not trusted, so the game could not log in. Press Join to ask again.", "Сертификату не доверились, поэтому игра не сможет войти. Нажмите «Подключиться», чтобы спросить снова.");
            A("join.err.trust", "Windows did not add the certificate (permission refused?). Press Join to try again.", "Windows не добавила сертификат (отказано в разрешении?). Нажмите «Подключиться», чтобы повторить.");
            // Two slots, {1} inside parentheses; three paragraphs split by \n\n.
            A("join.ask.trust", "Trust the server \"{0}\"?\n\nIts certificate is the one in the code your friend gave you (fingerprint {1}). It can vouch only for names under actual.battle.net, never for other websites.\n\nWindows asks for permission once.", "Доверять серверу «{0}»?\n\nЕго сертификат совпадает с кодом от друга (отпечаток {1}). Он может подтверждать только имена в actual.battle.net и никогда другие сайты.\n\nWindows один раз попросит разрешение.");
            // Same two-slot shape as join.ask.trust.
            A("add.ca.ask", "Trust the certificate of \"{0}\" on this PC?\n\nThe game checks the server's certificate and drops the connection when this PC does not trust it. This one came from the server's login port (fingerprint {1}). It can vouch only for names under actual.battle.net, never for other websites.\n\nSay yes only for a server you know (your own on another PC, or a friend's). Windows asks for permission once.", "Доверять сертификату «{0}» на этом ПК?\n\nИгра проверяет сертификат сервера и обрывает соединение, если этот ПК ему не доверяет. Этот сертификат получен с порта входа сервера (отпечаток {1}). Он может подтверждать только имена в actual.battle.net и никогда другие сайты.\n\nОтвечайте «да» только для знакомого сервера (своего на другом ПК или сервера друга). Windows один раз попросит разрешение.");
            // Three slots, {0} to {2}; a call with fewer arguments gets the raw text back.
            A("add.ca.noanswer", "The server was added, but its certificate could not be read: {0} port {1} did not answer ({2}).\n\nThe game checks that certificate. On the server PC, Host for friends must be on (or Host-For-Others.cmd run) so other PCs can reach it. Then remove this entry and add it again, or trust the server's certs\\ca.pem on this PC by hand. Easiest: ask your friend for a join code and use Join a friend.", "Сервер добавлен, но его сертификат не прочитан: {0}, порт {1} не ответил ({2}).\n\nИгра проверяет этот сертификат. На ПК с сервером должен быть включён «Игра с друзьями» (или запущен Host-For-Others.cmd), иначе другие ПК до него не достучатся. Потом удалите эту запись и добавьте снова, или вручную добавьте certs\\ca.pem сервера в доверенные на этом ПК. Проще всего: попросите у друга код и используйте «Подключиться к другу».");
            // Two slots, with {1} written before {0}; argument order still decides which value
            // goes where.
            A("add.ca.bad", "The server was added, but its certificate is not one the launcher trusts for you: {1}\n\nIf \"{0}\" is your own server, trust its certs\\ca.pem on this PC by hand.", "Сервер добавлен, но лаунчер не может доверить его сертификат: {1}\n\nЕсли «{0}» ваш собственный сервер, вручную добавьте его certs\\ca.pem в доверенные на этом ПК.");
            // Two slots, {0} used twice.
            A("add.ca.portal", "The server's certificate is for {0}, but the portal name you entered is {1}: the game will refuse it. Remove this entry and add it again with {0}.", "Сертификат сервера выдан для {0}, а введённое имя портала {1}: игра его не примет. Удалите эту запись и добавьте снова с {0}.");
            // No slots.
            A("add.ca.trustfail", "Windows did not add the certificate (permission refused?). Remove this entry and add it again to retry.", "Windows не добавила сертификат (отказано в разрешении?). Удалите эту запись и добавьте снова, чтобы повторить.");
            // From here down to setup.install the Russian text is empty, so with Code "ru" T
            // returns the English text for each of these keys.
            A("add.title", "Add a server", "");
            A("add.go", "Add", "");
            // One slot. Example: T("add.bad", "Address") returns "Address: please check this
            // field." in both languages.
            A("add.bad", "{0}: please check this field.", "");
            A("setup.title", "Setup", "");
            A("setup.find", "Looking for your WoW Forever game...", "");
            A("setup.pick", "Choose your game folder:", "");
            A("setup.none", "Your game was not found. Press Browse... and choose its folder.", "");
            A("setup.use", "Use this folder", "");
            A("setup.nocert", "The package has no certificate of its own (certs\\ca.pem).", "");
            A("setup.cert", "This PC trusts the server's certificate.", "");
            // setup.cert.fail, setup.hosts and setup.hosts.fail take one slot each.
            A("setup.cert.fail", "The server's certificate could not be trusted (code {0}).", "");
            A("setup.hosts", "{0} points at this PC.", "");
            A("setup.hosts.fail", "The hosts file could not be changed (code {0}).", "");
            // No slots; the backslash is escaped in the source and shows as one.
            A("setup.install", "Installing the server (repack\\install.ps1)...", "");

            // -- Game settings (rates, saved in the user's own config file) --
            A("btn.gamesettings", "Game settings...", "Настройки игры...");
            A("game.title", "Game settings", "Настройки игры");
            // No slots; the numbers in the text are literal examples.
            A("game.what", "1 = normal, 2 = double, 0.5 = half. Saved in your own settings file, which updates never change.", "1 = обычно, 2 = вдвое больше, 0.5 = вдвое меньше. Сохраняется в вашем файле настроек, обновления его не меняют.");
            A("game.xp", "Experience", "Опыт");
            A("game.drops", "Item drop chance", "Шанс выпадения предметов");
            A("game.gold", "Gold from mobs", "Золото с мобов");
            A("game.rep", "Reputation", "Репутация");
            A("game.honor", "Honor", "Честь");
            A("game.discovery", "Recipe discovery chance", "Шанс открыть рецепт");
            A("game.skill", "Skill-ups", "Рост навыков");
            A("game.skill.normal", "Normal", "Обычно");
            A("game.skill.easy", "Easy", "Легко");
            A("game.skill.veryeasy", "Very easy", "Очень легко");
            // One slot in parentheses.
            A("game.skill.own", "Own ({0})", "Свои ({0})");
            // Labels with no slots; game.deposit and game.cut include "(0 = ...)" as literal text,
            // which string.Format leaves alone because it has no braces.
            A("game.mining", "Times a mining vein can be mined", "Сколько раз копается жила");
            A("game.deposit", "Auction deposit (0 = free)", "Залог аукциона (0 = бесплатно)");
            A("game.cut", "Auction house cut (0 = none)", "Комиссия аукциона (0 = нет)");
            A("game.auctiontime", "Auction length", "Длительность аукциона");
            A("game.mail", "Mail with items or gold arrives at once", "Почта с вещами или золотом приходит сразу");
            // No slots.
            A("game.mixed", "(mixed)", "(разные)");
            A("game.save", "Save", "Сохранить");
            A("game.standard", "Standard values", "Стандартные значения");
            A("game.standard.note", "Standard values filled in. Press Save to keep them.", "Стандартные значения подставлены. Нажмите «Сохранить».");
            // Three slots. Example: T("game.bad", "Experience", 0, 10) returns "Experience: type a
            // number from 0 to 10.". With fewer than three arguments, string.Format throws and T
            // returns the raw text.
            A("game.bad", "{0}: type a number from {1} to {2}.", "{0}: введите число от {1} до {2}.");
            // No slots; game.saved below takes one.
            A("game.nothing", "Nothing changed.", "Ничего не изменено.");
            A("game.saved", "Saved in {0}. A running server restarts when you close the Bots window.", "Сохранено в {0}. Запущенный сервер перезапустится, когда вы закроете окно «Боты».");
            // No slots.
            A("game.restart", "A change takes effect when the server restarts (done for you when you close the Bots window).", "Изменение действует после перезапуска сервера (он перезапустится сам, когда вы закроете окно «Боты»).");
            // Called last, inside the static constructor, so it runs after every entry above and
            // before any other use of Lang. If it calls A with a key already stored above, the
            // later value replaces the earlier one.
            ChatTexts();
        }

        /// <summary>
        /// Picks a text for the current Code. The lookup does not depend on the text, only on the
        /// key. Example: with Code "ru", T("tab.news") returns "Новости"; with Code "en" it returns
        /// "News". The key must not be null, because TryGetValue throws on a null key.
        /// </summary>
        public static string T(string key)
        {
            string[] pair;
            // A missing key does not throw: the key itself is returned, so an unknown or misspelt
            // key shows up as text such as "tab.foo" instead of crashing the caller.
            if (!Text.TryGetValue(key, out pair))
            {
                return key;
            }
            // Russian is used only when Code is exactly "ru", the array has a second slot and that
            // slot holds text. Every array A creates has two slots, so the length check matters
            // only for arrays put in the table by other means. An empty slot, as for
            // "setup.title", falls through to English.
            if (Code == "ru" && pair.Length > 1 && !string.IsNullOrEmpty(pair[1]))
            {
                return pair[1];
            }
            // English is the fallback for every case above: Code not "ru", or an empty Russian
            // text.
            return pair[0];
        }

        /// <summary>
        /// Returns the English text regardless of Code, so a caller can get the English wording
        /// even while the UI shows Russian. Like T, a missing key comes back as the key itself and
        /// a null key makes TryGetValue throw.
        /// </summary>
        public static string English(string key)
        {
            string[] pair;
            if (!Text.TryGetValue(key, out pair))
            {
                return key;
            }
            // Slot 0 always holds the English text A stored, so no emptiness check is made here;
            // an entry stored with an empty English text would come back empty.
            return pair[0];
        }

        /// <summary>
        /// Formats the text chosen by T(key) with the arguments, so the language comes from Code
        /// while number and date formatting come from the current thread culture. Calling T with
        /// only a key picks the other overload, because C# prefers the non-params form.
        /// </summary>
        public static string T(string key, params object[] args)
        {
            // Any exception from string.Format, such as a placeholder index greater than or equal
            // to the number of arguments, is swallowed so a formatting mistake never stops the UI.
            try
            {
                // Example: T("status.ms", 42) calls T("status.ms") to get "{0} ms" (or "{0} мс"
                // for Russian) and then formats it into "42 ms".
                return string.Format(T(key), args);
            }
            catch (Exception)
            {
                // Returns the unformatted text with its placeholders, e.g. "This PC has {0} GB:
                // {1} fits it best." for T("bots.ram", 8). A null key still throws here, because
                // this call repeats the same lookup outside the try.
                return T(key);
            }
        }

        /// <summary>
        /// Stores only "ru" or "en", so Code always ends up as a value T understands.
        /// </summary>
        public static void Set(string code)
        {
            // Exact, case-sensitive match: "ru" gives "ru"; "RU", "ru-RU", null and any other
            // string give "en".
            Code = (code == "ru") ? "ru" : "en";
        }

        // The first time: Russian Windows, or a Russian client data under this
        // repack, means Russian. Anything else: English.
        public static string Guess(string serverDir)
        {
            // Every failure below, such as a null or malformed serverDir reaching Path.Combine,
            // lands in the empty catch and the method returns "en". It only returns a code; it
            // does not call Set or change Code.
            try
            {
                // Checked first, so a Russian Windows UI gives "ru" without looking at the disk.
                // TwoLetterISOLanguageName is "ru" for any Russian UI culture, e.g. ru-RU.
                if (CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "ru")
                {
                    return "ru";
                }
                // Combines with a backslash literal, so the path is built the Windows way; for
                // "C:\\S" it becomes "C:\\S\\data\\dbc".
                string dbc = Path.Combine(serverDir, "data\\dbc");
                // A ruRU folder under data\\dbc is the only other sign of Russian; only its
                // existence is checked, not its contents. Directory.Exists returns false instead
                // of throwing for missing paths.
                if (Directory.Exists(Path.Combine(dbc, "ruRU")))
                {
                    return "ru";
                }
            }
            catch (Exception)
            {
            }
            // Reached when neither check finds Russian or when anything above threw.
            return "en";
        }
    }
}
