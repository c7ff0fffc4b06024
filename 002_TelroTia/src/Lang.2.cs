using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace TelroTia
{
    // Launcher texts in two languages: English is the master set
    // (every key must be in it) and Russian is optional. A key missing in the
    // chosen language falls back to English, so a half-translated launcher
    // still works. Keeping this in one file means the GUI and the console
    // menu can never disagree about a wording.
    public static class Lang
    {
        /// <summary>
        /// Only "ru" changes anything: T compares this field with "ru", so any other value gives
        /// English. Set keeps it to "en" or "ru", but the field is public and can be assigned
        /// directly.
        /// </summary>
        public static string Code = "en";

        // key -> { English, Russian }
        static readonly Dictionary<string, string[]> Text = new Dictionary<string, string[]>();
        /// <summary>
        /// Index 0 is English and index 1 is Russian. A key added twice keeps only its last texts,
        /// because the indexer overwrites instead of throwing. Pass an empty Russian text to get
        /// the English fallback in T.
        /// </summary>
        static void A(string key, string en, string ru) { Text[key] = new string[] { en, ru }; }

        /// <summary>
        /// This runs once, before the first use of Lang, and fills the whole table. If any line
        /// here throws, every later use of the class fails with a TypeInitializationException.
        /// </summary>
        static Lang()
        {
            // ---- main window
            A("app", "WoW Forever Bots", "WoW Forever Bots");
            A("tab.news", "News", "Новости");
            A("tab.notes", "Patch notes", "Изменения");
            A("tab.server", "Server", "Сервер");
            A("tab.settings", "Settings", "Настройки");
            A("news.empty", "No news yet. News and patch notes are read from the release page on GitHub when the launcher can reach it.",
                "Новостей пока нет. Новости и список изменений читаются со страницы релизов на GitHub, когда есть доступ в интернет.");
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
            A("btn.join", "Join a friend", "Подключиться к другу");
            A("btn.browse", "Browse...", "Обзор...");
            A("btn.close", "Close", "Закрыть");
            A("btn.play", "PLAY NOW", "ИГРАТЬ");
            A("btn.ingame", "IN GAME", "В ИГРЕ");
            A("play.sub", "FOREVER BOTS", "FOREVER BOTS");
            A("play.sub.running", "GAME RUNNING", "ИГРА ЗАПУЩЕНА");
            A("play.sub.offline", "SERVER OFFLINE", "СЕРВЕР ВЫКЛЮЧЕН");
            // {0} takes the on/off word. Callers are expected to pass T("server.on") or
            // T("server.off") so it matches the chosen language.
            A("server.hint",
                "Auto-restart: {0}   (the server is started again by itself if it crashes)",
                "Авто-перезапуск: {0}   (сервер сам запустится снова, если упадёт)");
            A("server.on", "on", "вкл");
            A("server.off", "off", "выкл");
            A("status.title", "REALM STATUS", "СОСТОЯНИЕ");
            A("status.online", "Online", "В сети");
            A("status.starting", "Starting", "Запуск");
            A("status.offline", "Offline", "Выключен");
            A("status.checking", "Checking...", "Проверка...");
            A("status.login", "Login", "Вход");
            A("status.world", "World", "Мир");
            A("status.noanswer", "no answer", "нет ответа");
            A("status.ms", "{0} ms", "{0} мс");
            A("status.server", "SERVER", "СЕРВЕР");
            A("status.autorestart", "Auto-restart", "Авто-перезапуск");
            A("msg.keepopen", "Keep this window open while you play.", "Не закрывайте это окно, пока играете.");
            A("msg.ready", "READY. If your first attempt to enter failed, enter again without closing the game.",
                "ГОТОВО. Если первый вход не удался, войдите ещё раз, не закрывая игру.");
            A("msg.starting", "The server is starting.", "Сервер запускается.");
            A("msg.startingfirst", "The server is starting. The first start after an update takes a few minutes.",
                "Сервер запускается. Первый запуск после обновления занимает несколько минут.");
            A("msg.offline.local", "The server is offline. Press Start server in the Server tab.",
                "Сервер выключен. Нажмите «Запустить сервер» на вкладке «Сервер».");
            A("msg.offline.remote", "This server does not answer. Check the address in the Server tab.",
                "Этот сервер не отвечает. Проверьте адрес на вкладке «Сервер».");
            A("msg.gamestarting", "Starting the game...", "Запуск игры...");
            A("version.known", "Bots repack {0}", "Сборка Bots {0}");
            A("version.unknown", "Not an installed repack (version unknown)", "Это не установленная сборка (версия неизвестна)");
            A("version.new", "Bots repack {0} is out", "Вышла сборка Bots {0}");
            A("set.folder", "Game folder (_forever_ or _classic_beta_)", "Папка игры (_forever_ или _classic_beta_)");
            A("set.folder.none", "(not set, press Browse...)", "(не задана, нажмите «Обзор...»)");
            A("set.tray", "Hide to the tray while the game runs", "Прятать окно в трей, пока идёт игра");
            A("set.update", "Read news and check for a new repack on start", "Читать новости и проверять обновления при запуске");
            A("set.autostart", "Start the server when the launcher opens", "Запускать сервер при открытии лаунчера");
            A("set.look", "Look", "Оформление");
            A("set.language", "Language", "Язык");
            A("look.ember", "Horde", "Орда");
            A("look.slate", "Alliance", "Альянс");
            A("discord.title", "Join our Discord", "Наш Discord");
            A("discord.sub", "Help, news and bug reports", "Помощь, новости и сообщения об ошибках");
            A("task.start", "Starting the server. The first start after an install or update can take several minutes...",
                "Запуск сервера. Первый запуск после установки или обновления может занять несколько минут...");
            A("task.stop", "Saving characters and stopping the server (up to a minute)...", "Сохранение персонажей и остановка сервера (до минуты)...");
            A("task.restart", "Restarting the server...", "Перезапуск сервера...");
            A("task.update", "Updating. Please do not close this window...", "Обновление. Не закрывайте это окно...");
            A("task.backup", "Making a backup of accounts, characters and bots...", "Создание резервной копии аккаунтов, персонажей и ботов...");
            A("task.done", "Done.", "Готово.");
            A("update.relaunch", "The launcher was updated too. It now closes and opens again.",
                "Лаунчер тоже обновился. Сейчас он закроется и откроется снова.");
            A("task.failed", "That did not finish. The text above says what happened.", "Не удалось завершить. Подробности в тексте выше.");
            A("task.busy", "Something is already running. Wait until it is finished.", "Задача уже выполняется. Дождитесь её завершения.");
            A("task.running", "Working...", "Выполняется...");
            A("task.autoreston", "Auto-restart is ON: the server is started again by itself if it crashes.",
                "Авто-перезапуск ВКЛЮЧЁН: сервер сам запустится снова, если упадёт.");
            A("task.autorestoff", "Auto-restart is off. The server keeps running; if it crashes it stays down until you start it.",
                "Авто-перезапуск выключен. Сервер продолжает работать; если он упадёт, он останется выключенным.");
            A("task.alreadyup", "The server is already running.", "Сервер уже запущен.");
            A("task.alreadydown", "The server is not running.", "Сервер не запущен.");
            A("ask.update", "Install the new Bots repack now? The server is stopped and restarted, characters are kept and a backup is made first.",
                "Установить новую сборку Bots сейчас? Сервер будет остановлен и запущен снова, персонажи сохраняются, сначала делается резервная копия.");
            A("ask.update.game", "The game is running. Close it first, then update.", "Игра запущена. Сначала закройте её, затем обновляйте.");
            A("ask.stop", "Stop the server now? Anyone playing on it is disconnected.", "Остановить сервер сейчас? Все, кто играет на нём, будут отключены.");
            A("ask.remove", "Remove '{0}' from the list?", "Удалить «{0}» из списка?");
            A("ask.closegame", "The game is still running. If you close this window the login key is no longer re-applied when you log out and in again. Close anyway?",
                "Игра ещё запущена. Если закрыть это окно, ключ входа больше не будет применяться повторно при выходе и новом входе. Всё равно закрыть?");
            A("ask.closeserver", "The server is still running. It keeps running after this window is closed. Close the launcher?",
                "Сервер ещё работает. Он продолжит работать после закрытия этого окна. Закрыть лаунчер?");
            A("ask.serveroffline", "The server does not seem to be online. Start the game anyway?", "Похоже, сервер не в сети. Всё равно запустить игру?");
            A("ask.untrustedhost",
                "This PC does not trust this server's certificate yet, so the game will say \"disconnected\" (BLZ51901016) at login.\n\nOn the server PC open Host for friends and copy the join code. Here press Join a friend, paste the code and press Join. That sets this server up here.\n\nStart the game anyway?",
                "Этот ПК ещё не доверяет сертификату этого сервера, поэтому при входе игра скажет «Вы были отключены» (BLZ51901016).\n\nНа ПК с сервером откройте «Игра с друзьями» и скопируйте код. Здесь нажмите «Подключиться к другу», вставьте код и нажмите «Подключиться». Так сервер настроится на этом ПК.\n\nВсё равно запустить игру?");
            A("err.searching", "Still looking for your WoW Forever game (at most half a minute). Press PLAY again in a moment.",
                "Ещё ищу вашу игру WoW Forever (не больше полминуты). Нажмите «ИГРАТЬ» ещё раз через мгновение.");
            A("err.nofolder", "Choose your game folder (_forever_ with Wow.exe, or _classic_beta_ with WowB.exe) to play.",
                "Выберите папку игры (_forever_ с Wow.exe или _classic_beta_ с WowB.exe), чтобы играть.");
            A("err.gamerunning", "The game is already running. Close it first.", "Игра уже запущена. Сначала закройте её.");
            // The "\n" sequences are line breaks shown in the message box. {0} is the temporary
            // folder path.
            A("pkg.temp",
                "The launcher is running from a temporary folder:\n{0}\n\nThis happens when it is opened from inside the zip. Right-click the zip, choose Extract All, and open QuadeVelLauncher.exe in the unpacked folder.",
                "Лаунчер запущен из временной папки:\n{0}\n\nТак бывает, если открыть его прямо из zip-архива. Нажмите на архив правой кнопкой мыши, выберите «Извлечь все» и откройте QuadeVelLauncher.exe в распакованной папке.");
            // {0} is a count and {1} is an example file. The doubled backslash shows as a single
            // one.
            A("pkg.missing",
                "{0} file(s) of the package are missing or not complete, for example:\n{1}\n\nThe zip was not fully unpacked. Unpack the whole zip again into a new, empty folder without spaces, such as C:\\QuadeVel (right-click the zip, Extract All), and open the launcher from there.\n\nThe full download is WoW-Forever-Bots-<version>.zip, not the small update zip.",
                "Не хватает файлов пакета или они не полные ({0}), например:\n{1}\n\nАрхив распакован не полностью. Распакуйте весь архив заново в новую пустую папку без пробелов, например C:\\QuadeVel (правой кнопкой по архиву, «Извлечь все»), и откройте лаунчер оттуда.\n\nПолная загрузка называется WoW-Forever-Bots-<версия>.zip, а не маленький архив обновления.");
            A("pkg.spaces",
                "This folder has a space in its path:\n{0}\n\nThe server can't run from there. Move the whole folder to a path without spaces, such as C:\\QuadeVel, and open the launcher again.",
                "В пути к этой папке есть пробел:\n{0}\n\nСервер не может работать оттуда. Перенесите всю папку в путь без пробелов, например C:\\QuadeVel, и откройте лаунчер снова.");
            A("patch.applied", "Server key applied. If the first login failed, log in again.",
                "Ключ сервера применён. Если первый вход не удался, войдите ещё раз.");
            A("patch.again", "Server key applied again.", "Ключ сервера применён снова.");
            A("patch.waiting", "Log in now: the server key is applied when you press Log in.",
                "Войдите в игру: ключ сервера применяется при нажатии «Вход».");
            A("patch.retry", "Could not write the key; trying again.", "Не удалось записать ключ; повторная попытка.");
            A("patch.several", "Several key tables found; waiting.", "Найдено несколько таблиц ключей; ожидание.");
            A("patch.late", "Press Log in in the game; the server key is applied then. If the login fails, log in again.",
                "Нажмите «Вход» в игре, тогда ключ сервера применится. Если вход не удался, войдите ещё раз.");
            A("note.login", "Type your account and password in the game, then press Log in.",
                "Введите в игре аккаунт и пароль, затем нажмите «Вход».");
            A("note.applied", "Server key applied. If the login failed, press Log in again.",
                "Ключ сервера применён. Если вход не удался, нажмите «Вход» ещё раз.");
            A("patch.open", "Could not open the game process. Start the launcher as the same Windows user as the game.",
                "Не удалось открыть процесс игры. Запустите лаунчер от того же пользователя Windows, что и игру.");
            A("info.name", "Name", "Название");
            A("info.address", "Address", "Адрес");
            A("info.portal", "Portal name", "Имя портала");
            A("info.group", "Region group", "Группа региона");
            A("info.ports", "Login port {0}, world port {1}", "Порт входа {0}, порт мира {1}");

            // ---- bot chat (Ollama and the model picked in it)
            A("btn.chat", "Bot chat...", "Чат ботов...");

            // ---- number of bots
            A("bots.title", "Bots", "Боты");
            A("bots.what", "How many bots live in the world around you. More bots need more memory.",
                "Сколько ботов живёт в мире вокруг вас. Чем больше ботов, тем больше нужно памяти.");
            // {0} is the memory in GB and {1} is the name of the best setting, which is itself a
            // looked-up text.
            A("bots.ram", "This PC has {0} GB: {1} fits it best.", "На этом ПК {0} ГБ: лучше всего подходит «{1}».");
            A("bots.low", "Low", "Мало");
            A("bots.default", "Normal (the server's default)", "«Обычно» (по умолчанию сервера)");
            A("bots.ownsize", "your own numbers (up to {0} awake)", "ваши собственные числа (до {0} активных)");
            // The Yes/No lines describe the buttons of a Yes/No box. They must stay in step with
            // the dialog that uses this text.
            A("bots.toomany",
                "This PC has {0} GB of memory. Bots are set to {1}, which is made for 16 GB or more: the server, its bots and the game together can fill the memory and make the whole PC freeze.\n\nYes: switch to Low (best for this PC) and start.\nNo: keep it and start.\n\nThis question comes once for this setting; the Bots / settings button changes it any time.",
                "На этом ПК {0} ГБ памяти. Боты: {1}, а это рассчитано на 16 ГБ и больше: сервер, его боты и игра вместе могут занять всю память, и весь ПК зависнет.\n\nДа: переключить на «Мало» (лучше для этого ПК) и запустить.\nНет: оставить как есть и запустить.\n\nЭтот вопрос задаётся один раз для этой настройки; кнопка «Боты / настройки» меняет её в любое время.");
            A("bots.normal", "Normal", "Обычно");
            A("bots.high", "High", "Много");
            A("bots.off", "Off", "Выкл.");
            A("bots.offsub", "no world bots\nyour bots still come", "без ботов в мире\nваши боты остаются");
            A("bots.nowoff", "Now: Off: no world bots. Your own bots, dungeon finder and battleground bots still come.",
                "Сейчас: «Выкл.»: ботов в мире нет. Ваши боты, боты поиска подземелий и полей боя остаются.");
            A("bots.savedoff", "Saved: Off. A World bots pick made in game (ForeverBots panel) wins over this until Use config file is pressed there.",
                "Сохранено: «Выкл.». Выбор «Боты в мире» в игре (панель ForeverBots) важнее, пока там не нажата «Как в файле настроек».");
            A("bots.sub", "{0} awake\n{1} per zone", "{0} активных\n{1} в зоне");
            A("bots.ram0", "under 16 GB", "меньше 16 ГБ");
            A("bots.ram1", "16 GB or more", "от 16 ГБ");
            A("bots.ram2", "32 GB or more", "от 32 ГБ");
            A("bots.numbers", "up to {0} awake, {1} per zone, {2} in a city", "до {0} активных, {1} в зоне, {2} в столице");
            A("bots.best", "best for this PC", "лучше для этого ПК");
            A("bots.now", "Now: {0}: {1}.", "Сейчас: «{0}»: {1}.");
            A("bots.own", "Now: your own numbers: {0}. Choosing one above replaces them.",
                "Сейчас: ваши собственные числа: {0}. Выбор выше заменит их.");
            A("bots.none", "Now: no Bots lines yet, so the server uses its older bot numbers. Choosing one above sets them.",
                "Сейчас: строк Bots ещё нет, сервер использует старые числа ботов. Выбор выше задаст их.");
            A("bots.later", "But {0} sets bot numbers too and wins: take those lines out of it.",
                "Но файл {0} тоже задаёт число ботов и имеет приоритет: уберите из него эти строки.");
            // {0} is the file that won and {1} is the file that now holds its numbers. {1} appears
            // twice, so one argument fills both.
            A("bots.adopted",
                "{0} set bot numbers too and won over {1}. Its numbers are now in {1} and its lines are turned off (the old file is kept as .bak). The server uses the same numbers as before.",
                "Файл {0} тоже задавал число ботов и имел приоритет над {1}. Его числа теперь в {1}, а его строки отключены (старый файл сохранён как .bak). Сервер использует те же числа, что и раньше.");
            A("bots.lateroff", "The same lines in {0} were turned off, so this choice is the one the server uses.",
                "Такие же строки в {0} отключены, чтобы сервер использовал именно этот выбор.");
            A("realm.adopted",
                "{0} set GameType too and won over {1}. Its value is now in {1} and its line is turned off (the old file is kept as .bak). The realm type stays the same.",
                "Файл {0} тоже задавал GameType и имел приоритет над {1}. Значение теперь в {1}, а его строка отключена (старый файл сохранён как .bak). Тип мира не изменился.");
            A("bots.where", "(These lines are in {0}.)", "(Эти строки в {0}.)");
            A("bots.saved", "Saved: {0}: {1}.", "Сохранено: «{0}»: {1}.");
            // {1} is a file name. The text adds ".bak" to it itself.
            A("bots.tidied", "{0} line(s) in your settings file would have stopped the server and were turned off (the old file is {1}.bak).",
                "{0} строк(и) в вашем файле настроек остановили бы сервер и были отключены (старый файл: {1}.bak).");
            A("bots.failed", "Could not save: {0}", "Не удалось сохранить: {0}");
            A("bots.restart", "A running server restarts when you close this window, so the bots change.",
                "Работающий сервер перезапустится, когда вы закроете это окно, чтобы число ботов изменилось.");
            A("bots.file", "Edit the settings file", "Изменить файл настроек");

            // ---- realm type
            A("btn.realmtype", "Realm type...", "Тип мира...");
            A("realm.title", "Realm type", "Тип мира");
            A("realm.what", "The rules for fighting other players on your realm. The game's realm list shows the type after the server restarts.",
                "Правила боя с другими игроками в вашем мире. Список миров в игре покажет тип после перезапуска сервера.");
            A("realm.normal", "Normal", "Обычный");
            A("realm.pvp", "PvP", "PvP");
            A("realm.rp", "RP", "RP");
            A("realm.rppvp", "RP-PvP", "RP-PvP");
            A("realm.ffa", "FFA PvP", "FFA PvP");
            A("realm.d0", "Players of the other faction can attack you only when you turn PvP on yourself.",
                "Игроки другой фракции могут напасть на вас, только если вы сами включили PvP.");
            A("realm.d1", "In contested zones and enemy lands players of the other faction can attack you at any time.",
                "В спорных зонах и на землях врага игроки другой фракции могут напасть на вас в любой момент.");
            A("realm.d6", "Role-play realm; fighting players works as on Normal.", "Ролевой мир; бой с игроками как в «Обычном».");
            A("realm.d8", "Role-play realm; fighting players works as on PvP.", "Ролевой мир; бой с игроками как в «PvP».");
            A("realm.d16", "Everyone can attack everyone outside cities and inns, your own faction too. The realm list shows it as PvP.",
                "Все могут нападать на всех вне городов и таверн, даже на свою фракцию. В списке миров он показан как PvP.");
            A("realm.onefaction", "A new character must be of the same faction as the account's other characters here; characters you already have stay.",
                "Новый персонаж должен быть той же фракции, что и другие персонажи учётной записи здесь; уже созданные персонажи остаются.");
            A("realm.now", "Now: {0}.", "Сейчас: «{0}».");
            A("realm.own", "Now: your own GameType = {0}. Choosing one above replaces it.",
                "Сейчас: ваш собственный GameType = {0}. Выбор выше заменит его.");
            A("realm.later", "But {0} sets GameType too and wins: take that line out of it.",
                "Но файл {0} тоже задаёт GameType и имеет приоритет: уберите из него эту строку.");
            A("realm.saved", "Saved: {0}.", "Сохранено: «{0}».");
            A("realm.restart", "A running server restarts when you close this window, so the new type takes effect.",
                "Работающий сервер перезапустится, когда вы закроете это окно, чтобы новый тип вступил в силу.");

            A("chat.title", "Bot chat", "Чат ботов");
            A("chat.state.on", "Bot chat is on ({0})", "Чат ботов включён ({0})");
            A("chat.state.off", "Bot chat is off", "Чат ботов выключен");
            A("chat.what",
                "With bot chat on, bots answer your whispers and party chat with replies generated by a language model that runs on this PC (Ollama). Replies can be odd or wrong. Orders (follow, stay, attack...) work as before.",
                "Когда чат ботов включён, боты отвечают на ваш шёпот и чат группы ответами, которые генерирует языковая модель на этом компьютере (Ollama). Ответы бывают странными или неверными. Команды (за мной, стой, атакуй...) работают как раньше.");
            A("chat.download",
                "Turning it on downloads Ollama (about 1 GB, from ollama.com, MIT licence) if it is not installed yet, and the model you pick (from Ollama's servers). Everything runs on this PC: nothing you say to bots is sent anywhere.",
                "При включении скачиваются Ollama (около 1 ГБ, ollama.com, лицензия MIT), если её ещё нет, и выбранная модель. Всё работает на этом компьютере: ваши сообщения ботам никуда не отправляются.");
            A("set.chat.on", "On: generated replies ({0})", "Включён: ответы модели ({0})");
            A("set.chat.off", "Off: bots use their usual lines", "Выключен: обычные фразы ботов");
            A("chat.license", "Model licence: Meta's Llama 3.2 Community License (click to read it)",
                "Лицензия модели: Meta Llama 3.2 Community License (нажмите, чтобы прочитать)");
            A("chat.ram.ok", "This PC has {0} GB of memory: enough for either model next to the server and the game.",
                "У этого компьютера {0} ГБ памяти: хватит для любой модели вместе с сервером и игрой.");
            A("chat.ram.low", "This PC has {0} GB of memory. Under 16 GB the model, the server and the game can run short: the small model is advised.",
                "У этого компьютера {0} ГБ памяти. Меньше 16 ГБ: модели, серверу и игре может не хватить памяти, лучше маленькая модель.");
            // The 16 GB threshold matches the one in "chat.ram.low" and "bots.toomany". Changing
            // one wording without the others makes them disagree.
            A("chat.ram.unknown", "The memory of this PC could not be read. Under 16 GB, pick the small model.",
                "Не удалось узнать объём памяти. Если меньше 16 ГБ, выберите маленькую модель.");
            A("chat.better", "Better: llama3.2:3b (about 2 GB, 3-4 GB memory)", "Лучше: llama3.2:3b (около 2 ГБ, 3-4 ГБ памяти)");
            A("chat.small", "Small: llama3.2:1b (about 1.3 GB, 2 GB memory)", "Маленькая: llama3.2:1b (около 1,3 ГБ, 2 ГБ памяти)");
            A("chat.on.download", "Download and turn on", "Скачать и включить");
            A("chat.on", "Turn on", "Включить");
            A("chat.on.again", "Check and turn on", "Проверить и включить");
            A("chat.off", "Turn off", "Выключить");
            A("chat.remove", "Remove model", "Удалить модель");
            A("chat.close", "Close", "Закрыть");
            A("chat.stop", "Stop", "Стоп");
            A("ru.nopack", "Battle.net has not downloaded Russian for this game yet, so it starts in English this time. In Battle.net: WoW Forever, the gear next to Play, Game Settings, Game Languages: Text Language Russian (and Spoken Language if you like). Let it download, then press PLAY here again.",
                "Battle.net ещё не скачал русский язык для этой игры, поэтому сейчас она запустится на английском. В Battle.net: WoW Forever, шестерёнка рядом с «Играть», «Настройки игры», «Языки игры»: язык текста «Русский» (и язык озвучки, если хотите). Дождитесь загрузки и снова нажмите «ИГРАТЬ» здесь.");
            A("build.hint",
                "Update the game with Battle.net (WoW Forever), then choose its folder: the one with _forever_ (Wow.exe) or _classic_beta_ (WowB.exe).",
                "Обновите игру через Battle.net (WoW Forever), затем выберите её папку: ту, где _forever_ (Wow.exe) или _classic_beta_ (WowB.exe).");
            A("build.newer.update",
                "The newest Bots repack ({0}) works with build {1}: press Update on the Server tab to get it.",
                "Новая сборка Bots ({0}) работает с версией {1}: нажмите «Обновить» на вкладке «Сервер».");
            A("build.newer.wait",
                "Battle.net has updated the game to build {0}, newer than this repack knows. A repack update for it usually follows soon (see our Discord).",
                "Battle.net обновил игру до версии {0}, которую эта сборка ещё не знает. Обновление сборки обычно выходит вскоре (см. наш Discord).");
            A("build.older",
                "Update the game with Battle.net (WoW Forever) to build {0}.",
                "Обновите игру через Battle.net (WoW Forever) до версии {0}.");
            // {0} game path, {1} build found, {2} build the repack needs, {3} what to do, {4} the question.
            A("build.ask",
                "The game in {0} is build {1}. This server is set up for {2}.\n\n{3}\n\nWith another build you can log in, but the realm list may stay empty. {4}",
                "Игра в {0} версии {1}. Этот сервер настроен на {2}.\n\n{3}\n\nС другой версией вход возможен, но список миров может остаться пустым. {4}");
            A("build.ask.play", "Start the game anyway?", "Всё равно запустить игру?");
            A("build.ask.folder", "Use this folder anyway?", "Всё равно использовать эту папку?");
            // Untested game build: newer than the repack knows.
            A("build.untested.title", "Untested game build", "Непроверенная версия игры");
            A("build.untested",
                "The game ({0}) is build {1}. Battle.net has updated it to a build this repack has not been tested with yet (it knows {2}).\n\nYou can play it anyway, AT YOUR OWN RISK:\n- the game can crash or disconnect,\n- some things can look or work wrong (visual bugs, missing or odd game data),\n- it is not supported: please report what you see in #bug-report on our Discord.\n\nA repack update for this build usually follows soon; it then replaces this.\n\nThis PC's server will let build {1} in from now on (it restarts if it is running). You are asked only once for this build; Settings, Untested builds takes it back.\n\nPlay build {1} anyway?",
                "Игра ({0}) версии {1}. Battle.net обновил её до версии, с которой эта сборка ещё не проверена (она знает {2}).\n\nМожно играть и так, НА СВОЙ СТРАХ И РИСК:\n- игра может вылетать или отключаться,\n- что-то может выглядеть или работать неправильно (графические ошибки, странные или отсутствующие игровые данные),\n- это не поддерживается: пожалуйста, сообщайте о замеченном в #bug-report в нашем Discord.\n\nОбновление сборки для этой версии обычно выходит вскоре и тогда заменит это.\n\nСервер этого ПК с этого момента будет пускать версию {1} (если он запущен, он перезапустится). Вопрос задаётся один раз для этой версии; отменить можно в «Настройки», «Непроверенные версии».\n\nВсё равно играть на версии {1}?");
            A("untested.restarting", "Restarting the server so it lets in build {0}; press PLAY when it is up.",
                "Сервер перезапускается, чтобы пускать версию {0}; нажмите «ИГРАТЬ», когда он запустится.");
            // {0} build number
            A("untested.playing", "Untested build {0}, at your own risk: report problems in #bug-report.",
                "Непроверенная версия {0}, на свой риск: о проблемах пишите в #bug-report.");
            A("btn.untested", "Untested builds", "Непроверенные версии");
            A("host.builds", "New game build", "Новая версия игры");
            A("untested.title", "Untested game builds", "Непроверенные версии игры");
            // {1} comes before {0} in the text. {1} is the newest known build and {0} is the game
            // name, so arguments stay in numeric order, not reading order.
            A("untested.what",
                "Builds newer than this repack knows ({1}) that this PC's server lets in anyway, at the players' own risk (crashes, disconnects, visual bugs). Only newer {0} builds can be added. A repack update that knows a build removes it here.",
                "Версии новее известных этой сборке ({1}), которые сервер этого ПК всё равно пускает, на риск игроков (вылеты, отключения, графические ошибки). Добавить можно только более новые версии {0}. Обновление сборки, которое знает версию, убирает её отсюда.");
            A("untested.list", "Let in now:", "Сейчас пускаются:");
            A("untested.none", "None: only the builds this repack knows are let in.", "Нет: пускаются только версии, известные этой сборке.");
            A("untested.build", "Build number (for example 70700):", "Номер версии (например 70700):");
            A("untested.add", "Allow", "Разрешить");
            A("untested.remove", "Stop letting in the selected build", "Больше не пускать выбранную версию");
            // {0} is the build being let in and {1} is the build the repack knows. This is the
            // reverse of "build.untested", where {1} is the game's build.
            A("build.untested.host",
                "Let players on build {0} into this PC's server? This repack has not been tested with that build yet (it knows {1}).\n\nThey play AT THEIR OWN RISK: the game can crash or disconnect, and some things can look or work wrong (visual bugs, missing or odd game data). Tell them to report problems in #bug-report on our Discord.\n\nA repack update for this build usually follows soon; it then replaces this.\n\nLet build {0} in?",
                "Пускать игроков с версией {0} на сервер этого ПК? Эта сборка с этой версией ещё не проверена (она знает {1}).\n\nОни играют НА СВОЙ СТРАХ И РИСК: игра может вылетать или отключаться, что-то может выглядеть или работать неправильно (графические ошибки, странные или отсутствующие игровые данные). Попросите их сообщать о проблемах в #bug-report в нашем Discord.\n\nОбновление сборки для этой версии обычно выходит вскоре и тогда заменит это.\n\nПускать версию {0}?");
            A("untested.bad", "\"{0}\" is not a build number. Type only the last number of the game version, for example 70700.",
                "«{0}» не номер версии. Введите только последнее число версии игры, например 70700.");
            A("untested.have", "Build {0} is already let in.", "Версия {0} уже пускается.");
            // {0} is the typed build, {1} the game and {2} the newest known build.
            A("untested.notnewer",
                "Build {0} can't be added: only {1} builds newer than {2} can be played untested. Older builds: update the game with Battle.net.",
                "Версию {0} добавить нельзя: на свой риск можно играть только на версиях {1} новее {2}. Для старых версий обновите игру через Battle.net.");
            A("untested.added", "Build {0} is let in after the server restarts.", "Версия {0} будет пускаться после перезапуска сервера.");
            A("untested.removed", "Build {0} is no longer let in after the server restarts.", "Версия {0} больше не будет пускаться после перезапуска сервера.");
            A("untested.restart", "Changes take effect when the server restarts (the launcher restarts a running server when you close this window).",
                "Изменения вступают в силу после перезапуска сервера (лаунчер перезапустит работающий сервер, когда вы закроете это окно).");
            A("chat.help", "Help, and how to do it by hand", "Справка и ручная настройка");
            A("chat.restartnote", "The setting is kept: bot chat is on at every server start until you turn it off. An Ollama installed from here runs only while the server runs. A running server is restarted when this is done.",
                "Настройка сохраняется: чат ботов включён при каждом запуске сервера, пока вы его не выключите. Ollama, установленная отсюда, работает только пока работает сервер. Запущенный сервер будет перезапущен.");
            A("chat.later", "Note: {0} also sets Playerbot.ChatModel.Enable and is read later, so its value wins. Remove that line from it.",
                "Внимание: {0} тоже задаёт Playerbot.ChatModel.Enable и читается позже, поэтому действует его значение. Удалите эту строку из него.");
            A("chat.step.check", "Looking for Ollama...", "Поиск Ollama...");
            A("chat.step.download", "Downloading Ollama...", "Скачивание Ollama...");
            A("chat.step.install", "Installing Ollama (a minute or two)...", "Установка Ollama (минута-две)...");
            A("chat.step.starting", "Starting Ollama...", "Запуск Ollama...");
            A("chat.step.model", "Downloading the model {0}...", "Скачивание модели {0}...");
            A("chat.step.verify", "Checking the download...", "Проверка загрузки...");
            A("chat.step.saving", "Saving the server setting...", "Сохранение настройки сервера...");
            A("chat.step.remove", "Removing {0}...", "Удаление {0}...");
            A("chat.mb", "{0} of {1} MB", "{0} из {1} МБ");
            // This is the same wording as "chat.state.on" but a separate key, so the two can be
            // reworded apart.
            A("chat.done.on", "Bot chat is on ({0})", "Чат ботов включён ({0})");
            A("chat.done.off", "Bot chat is off", "Чат ботов выключен");
            A("chat.done.removed", "The model is removed", "Модель удалена");
            A("chat.done.removed.note", "Ollama itself stays installed; Windows Settings, Apps removes it.",
                "Сама Ollama остаётся установленной; удалить её можно в Параметрах Windows, раздел «Приложения».");
            A("chat.done.restart", "Restarting the server so the bots pick it up...", "Перезапуск сервера, чтобы боты применили настройку...");
            A("chat.done.next", "It takes effect the next time the server starts.", "Настройка заработает при следующем запуске сервера.");
            A("chat.cancelled", "Stopped. Press the button again to continue; finished downloads are kept.",
                "Остановлено. Нажмите кнопку ещё раз, чтобы продолжить; уже скачанное сохраняется.");
            A("chat.err.noserve", "Ollama is installed but does not answer. Start Ollama from the Start menu and try again.",
                "Ollama установлена, но не отвечает. Запустите Ollama из меню «Пуск» и попробуйте снова.");
            A("chat.err.install", "Ollama's installer did not finish (code {0}). You can install it from ollama.com yourself, then press the button again.",
                "Установщик Ollama не завершился (код {0}). Установите её сами с ollama.com и нажмите кнопку ещё раз.");
            A("chat.err.pull", "The model download failed: {0}", "Не удалось скачать модель: {0}");
            A("chat.ask.remove", "Remove the downloaded llama3.2 models to free disk space? Bot chat is switched off too.",
                "Удалить скачанные модели llama3.2, чтобы освободить место на диске? Чат ботов тоже будет выключен.");
            A("chat.ask.cancel", "Stop now? What is downloaded so far is kept.", "Остановить? Уже скачанное сохраняется.");

            // ---- host for others
            A("btn.host", "Host for friends", "Игра с друзьями");
            A("btn.hostset", "Host for friends...", "Игра с друзьями...");
            A("set.host.on", "On: friends can join \"{0}\"", "Включён: «{0}»");
            A("host.start", "Start the server on the Server tab: friends can join while it runs.",
                "Запустите сервер на вкладке «Сервер»: друзья могут заходить, пока он работает.");
            A("set.host.off", "Off: only this PC plays here", "Выключен: играть можете только вы");
            A("set.host.needinstall", "Finish the install (Install.cmd) to host", "Завершите установку (Install.cmd)");
            A("host.needinstall",
                "Host for friends needs this PC's own server, and its install has not finished. Run Install.cmd in the main folder and let it finish; then Host for friends works here.",
                "Для игры с друзьями нужен собственный сервер на этом ПК, а его установка не завершена. Запустите Install.cmd в главной папке и дождитесь окончания; после этого игра с друзьями заработает.");
            A("host.needfiles",
                "Host for friends needs the repack's files next to the launcher (repack\\HostForOthers.ps1 is missing). Open QuadeVelLauncher.exe from the main repack folder, or unpack the whole zip again.",
                "Для игры с друзьями нужны файлы репака рядом с лаунчером (нет repack\\HostForOthers.ps1). Откройте QuadeVelLauncher.exe из главной папки репака или распакуйте весь архив заново.");
            A("info.code", "Friends can join: Host for friends shows the code", "Друзья могут зайти: код в окне «Игра с друзьями»");
            A("host.title", "Host for friends", "Игра с друзьями");
            A("host.state.off", "Only this PC can play on your server", "Сейчас играть на сервере можете только вы");
            A("host.state.on", "Friends can join \"{0}\"", "Друзья могут зайти на «{0}»");
            A("host.name", "My server name (your friends see it in their launcher)", "Название вашего сервера (будет видно друзьям при подключении)");
            A("host.name.note", "Change it any time; the code changes with it.", "При смене названия код обновится автоматически.");
            A("host.what",
                "Turn this on and your launcher makes a join code. Send the code to a friend: they paste it into Join a friend in their launcher and are on your server, no files or settings to swap. Off puts everything back.",
                "Нажмите «Включить», чтобы получить код доступа. Отправьте этот код другу: ему достаточно нажать «Подключиться к другу» в своём лаунчере и вставить его, чтобы сразу зайти на сервер — никаких файлов и сложных настроек! При нажатии на кнопку «Выключить» доступ для других игроков на вашем сервере будет закрыт.");
            A("host.code", "Join code: send it to your friends (Discord, a message)", "Код для входа: отправьте его друзьям (Discord, сообщение)");
            A("host.copy", "Copy", "Копировать");
            A("host.copied", "The code is copied. Paste it into a message to your friend.",
                "Код скопирован. Вставьте его в сообщение другу.");
            A("host.where", "Internet address {0}, home network {1}", "Адрес в интернете {0}, в домашней сети {1}");
            A("host.on", "Turn on", "Включить");
            A("host.off", "Turn off", "Выключить");
            // The port list 1119, 8081, 8085 is repeated in several texts below. Every copy has to
            // change together.
            A("host.safety",
                "Friends get only the game ports of this PC (1119, 8081, 8085); the database stays closed and your certificate's private key never leaves this PC. The code holds your internet address: give it only to people you trust.",
                "Когда вы открываете доступ друзьям, подключение разрешается только к игровым портам этого ПК (1119, 8081, 8085). База данных сервера остаётся закрытой, а приватные ключи безопасности хранятся исключительно на вашем компьютере. Внимание: сгенерированный код содержит ваш IP-адрес, отправляйте его только тем, кому доверяете!");
            A("host.accounts",
                "Each friend needs an account on your server: Server tab, Create account. Give the code only to people you trust.",
                "Каждому другу нужна учётная запись на вашем сервере: вкладка «Сервер», «Создать аккаунт». Давайте код только тем, кому доверяете.");
            // Each "\n\n" starts a new paragraph in the message box.
            A("host.ask.on",
                "Let friends join this server?\n\nThe login and world ports (TCP 1119, 8081, 8085) of this PC are opened to the internet: in Windows Firewall, and in your router when it allows that. The database stays closed. Windows asks for permission once.\n\nOnly give the code to people you trust. Turn it off here any time.",
                "Разрешить друзьям заходить на этот сервер?\n\nПорты входа и мира (TCP 1119, 8081, 8085) этого ПК откроются в интернет: в брандмауэре Windows и в роутере, если он это позволяет. База данных остаётся закрытой. Windows один раз попросит разрешение.\n\nДавайте код только тем, кому доверяете. Выключить можно здесь в любой момент.");
            A("host.step.script", "Setting up the server for friends (Windows asks for permission)...",
                "Настраиваю сервер для друзей (Windows попросит разрешение)...");
            A("host.step.router", "Asking your router to open the ports...", "Прошу роутер открыть порты...");
            A("host.step.address", "Checking your internet address...", "Проверяю интернет-адрес...");
            A("host.done.on", "Done: send the code to your friends", "Готово: отправьте код друзьям");
            A("host.done.off", "Done: only this PC can play on the server again. The ports are closed again.",
                "Готово: играть на сервере снова можете только вы. Порты снова закрыты.");
            A("host.failed", "That did not work", "Не получилось");
            A("host.err.script", "The setup stopped: {0}", "Настройка остановилась: {0}");
            A("host.err.nocode", "No code could be made: the internet address or certs\\ca.pem is missing.",
                "Код не создан: нет интернет-адреса или certs\\ca.pem.");
            A("host.router.ok", "Your router opened the ports by itself. Friends on the internet and in your home network can join.",
                "Роутер сам открыл порты. Друзья из интернета и из вашей домашней сети могут зайти.");
            A("host.router.manual",
                "Your router did not open the ports by itself. Friends in your home network can join now; for friends on the internet forward TCP 1119, 8081 and 8085 to {0} in your router (Port forwarding / Virtual server).",
                "Роутер не открыл порты сам. Друзья из вашей домашней сети уже могут зайти; для друзей из интернета перенаправьте в роутере TCP 1119, 8081 и 8085 на {0} (Port forwarding / Виртуальный сервер).");
            A("host.cgnat",
                "Your internet provider shares one internet address between many homes (CGNAT), so friends on the internet cannot reach this PC. Friends in your home network can join. For others use Radmin VPN or ZeroTier and Host-For-Others.cmd with that address.",
                "Провайдер даёт один интернет-адрес на много квартир (CGNAT), поэтому друзья из интернета не достучатся до этого ПК. Друзья из вашей домашней сети могут зайти. Для остальных используйте Radmin VPN или ZeroTier и Host-For-Others.cmd с этим адресом.");
            A("host.newaddress", "Your internet address changed since last time, so the code changed too. Send your friends the new one.",
                "Ваш интернет-адрес изменился, поэтому код тоже изменился. Отправьте друзьям новый.");
            A("host.restart", "The server restarts when you close this window, so it uses the new settings.",
                "Сервер перезапустится, когда вы закроете это окно, чтобы применить новые настройки.");
            // Yes, No and Cancel name the buttons of a three-button box, in that order.
            A("host.ask.way",
                "How do you want friends to reach your server?\n\nYes: Cloudflare tunnel (recommended). Nothing to set up in your router; a new code each time you turn it on.\n\nNo: port forwarding. Your router has to forward TCP 1119, 8081 and 8085 to this PC.\n\nCancel: do nothing.",
                "Как друзья будут подключаться к вашему серверу?\n\nДа: туннель Cloudflare (рекомендуется). Роутер настраивать не нужно; при каждом включении новый код.\n\nНет: проброс портов. Роутер должен пробрасывать TCP 1119, 8081 и 8085 на этот ПК.\n\nОтмена: ничего не делать.");
            A("host.ask.way.tunnelonly",
                "Friends will reach your server through a Cloudflare tunnel (nothing to set up in your router; a new code each time you turn it on).\n\nPress OK to continue.",
                "Друзья подключатся к вашему серверу через туннель Cloudflare (роутер настраивать не нужно; при каждом включении новый код).\n\nНажмите OK, чтобы продолжить.");
            A("host.mode.direct", "Port forwarding", "Проброс портов");
            A("host.mode.note", "Port forwarding: for a router that forwards TCP 1119, 8081 and 8085 to this PC. Press it again for the tunnel (no router setup).",
                "Проброс портов: для роутера, который перенаправляет TCP 1119, 8081 и 8085 на этот ПК. Нажмите ещё раз для туннеля (без настройки роутера).");
            A("tunnel.what",
                "Turn this on and your launcher opens a tunnel through Cloudflare and makes a join code. Send the code to a friend: they paste it into Join a friend and are on your server. Nothing to set up in your router.",
                "Включите, и лаунчер откроет туннель через Cloudflare и создаст код для входа. Отправьте код другу: он вставит его в «Подключиться к другу» и окажется на вашем сервере. В роутере ничего настраивать не нужно.");
            A("tunnel.safety",
                "The tunnel goes out from this PC to Cloudflare, so no port is opened in your router or firewall and your home address is not in the code. Friends reach only the game ports; the database stays closed.",
                "Туннель идёт с этого ПК к Cloudflare, поэтому в роутере и брандмауэре ничего не открывается, а вашего домашнего адреса нет в коде. Друзья получают только игровые порты; база данных остаётся закрытой.");
            A("tunnel.ask.on",
                "Let friends join this server?\n\nYour launcher starts Cloudflare's free tunnel program (cloudflared, downloaded once, about 55 MB). It connects out to Cloudflare, so your router and firewall stay closed. It runs only while hosting is on.\n\nThe code changes each time you turn this on. Only give it to people you trust.",
                "Разрешить друзьям заходить на этот сервер?\n\nЛаунчер запустит бесплатную программу туннеля Cloudflare (cloudflared, скачивается один раз, около 55 МБ). Она подключается к Cloudflare сама, поэтому роутер и брандмауэр остаются закрытыми. Она работает, только пока сервер открыт для друзей.\n\nКод меняется при каждом включении. Давайте его только тем, кому доверяете.");
            A("tunnel.step.download", "Downloading the tunnel program (once, about 55 MB): {0}%",
                "Скачиваю программу туннеля (один раз, около 55 МБ): {0}%");
            A("tunnel.step.open", "Opening the tunnel...", "Открываю туннель...");
            A("tunnel.step.close", "Closing the tunnel...", "Закрываю туннель...");
            A("tunnel.ok", "The tunnel is open. Friends anywhere can join while this PC and the server run.",
                "Туннель открыт. Друзья откуда угодно могут заходить, пока этот ПК и сервер работают.");
            A("tunnel.done.off", "Done: the tunnel is closed and only this PC can play on the server again.",
                "Готово: туннель закрыт, на сервере снова может играть только этот ПК.");
            A("tunnel.where", "Through Cloudflare: {0} (your home address stays hidden)",
                "Через Cloudflare: {0} (ваш домашний адрес скрыт)");
            A("tunnel.newcode", "The tunnel had to reconnect and got a new name, so the code changed. Send your friends the new one.",
                "Туннель переподключился и получил новое имя, поэтому код изменился. Отправьте друзьям новый.");
            A("tunnel.err.ended", "The tunnel closed by itself. Press Turn on to open a new one.",
                "Туннель закрылся сам. Нажмите «Включить», чтобы открыть новый.");
            A("tunnel.err.download", "The tunnel program could not be downloaded ({0}). Check your internet connection and try again.",
                "Не удалось скачать программу туннеля ({0}). Проверьте интернет и попробуйте снова.");
            A("tunnel.err.gaveup", "Cloudflare did not keep the tunnel open after several tries. Try again later, or use Port forwarding.",
                "Cloudflare не удержал туннель после нескольких попыток. Попробуйте позже или используйте проброс портов.");
            A("tunnel.step.check", "Checking that Cloudflare can be reached...", "Проверяю, доступен ли Cloudflare...");
            A("tunnel.err.blocked", "Cloudflare tunnels cannot be reached from your network (it may be blocked where you are). Press Turn on and pick port forwarding instead, or use a VPN and try the tunnel again.",
                "Туннели Cloudflare недоступны из вашей сети (возможно, они заблокированы в вашей стране). Нажмите «Включить» и выберите проброс портов или включите VPN и повторите.");
            A("tunnel.err.noname", "Cloudflare gave no tunnel name within a minute. Check your internet connection and try again.",
                "Cloudflare не выдал имя туннеля за минуту. Проверьте интернет и попробуйте снова.");
            A("tunnel.err.port", "Port {0} on this PC is already in use, so your friend's server cannot be reached through it. Close the program that uses it.",
                "Порт {0} на этом ПК уже занят, поэтому сервер друга через него недоступен. Закройте программу, которая его использует.");
            A("tunnel.err.portby", "Port {0} on this PC is already used by {1}, so your friend's server cannot be reached through it. Close {1} (or stop it in Task Manager, Details tab) and press Play again.",
                "Порт {0} на этом ПК уже занят программой {1}, поэтому сервер друга через него недоступен. Закройте {1} (или завершите её в Диспетчере задач, вкладка «Подробности») и снова нажмите «Играть».");
            // The commands are quoted for the user to type. Do not translate them in the Russian
            // text.
            A("tunnel.err.portreserved", "Windows keeps port {0} for itself right now (Hyper-V, WSL or Docker reserve ports, and that can change after a restart or a Windows update), so no program can use it. Fix: right-click Start, open Terminal (Admin) and run these two lines: net stop winnat   then   net start winnat. Then press Play again.",
                "Windows сейчас держит порт {0} за собой (Hyper-V, WSL или Docker резервируют порты, и это может измениться после перезагрузки или обновления Windows), поэтому ни одна программа не может его занять. Решение: правой кнопкой по «Пуск», откройте «Терминал (Администратор)» и выполните две строки: net stop winnat   затем   net start winnat. Потом снова нажмите «Играть».");
            A("tunnel.err.noanswer", "{0}'s tunnel does not answer. Is hosting still on? The code changes each time your friend turns hosting on: ask for the current one.",
                "Туннель {0} не отвечает. Сервер друга всё ещё открыт? Код меняется при каждом включении: попросите у друга текущий.");
            A("tunnel.err.serveroff", "{0}'s tunnel is open but their server is not running. Ask them to start it.",
                "Туннель {0} открыт, но сервер друга не запущен. Попросите его запустить сервер.");
            A("tunnel.err.ports", "{0}'s server runs only in part: port {1} does not answer yet. Wait a minute and press Join again.",
                "Сервер {0} работает не полностью: порт {1} пока не отвечает. Подождите минуту и снова нажмите «Подключиться».");
            A("tunnel.ask.stopown", "Your own server uses the same game ports as the way to \"{0}\". Stop your own server and play on \"{0}\"?",
                "Ваш сервер занимает те же игровые порты, что нужны для «{0}». Остановить ваш сервер и играть на «{0}»?");

            // ---- joining (one button for everyone)
            A("start.title", "Welcome", "Добро пожаловать");
            A("start.head", "How do you want to play?", "Как вы хотите играть?");
            A("start.install", "Install the repack", "Установить репак");
            A("start.install.what",
                "Your own server with bots on this PC. Sets up the server and reads the maps from your WoW Forever client (20 to 40 minutes, Windows asks for permission once).",
                "Свой сервер с ботами на этом ПК. Устанавливает сервер и читает карты из вашего клиента WoW Forever (20-40 минут, Windows один раз попросит разрешение).");
            A("start.install.download",
                "Your own server with bots on this PC. This download is the launcher only: the button opens the download page of the full repack.",
                "Свой сервер с ботами на этом ПК. Здесь только лаунчер: кнопка откроет страницу загрузки полного репака.");
            A("start.join", "Join a friend's server", "Сервер друга");
            A("start.join.what",
                "Nothing is installed. Paste the join code your friend sent you and play on their server.",
                "Ничего не устанавливается. Вставьте код, который прислал друг, и играйте на его сервере.");
            A("start.own", "Use my own server", "Свой собранный сервер");
            A("start.own.what",
                "Nothing is installed. For a server you built and run yourself, on this PC or another one: the launcher only connects your game to it.",
                "Ничего не устанавливается. Для сервера, который вы собрали и запускаете сами, на этом ПК или другом: лаунчер только подключает к нему игру.");
            A("start.own.next",
                "\"This PC (own server)\" is picked for a server on this PC. For a server on another PC press Add... on the Server tab.\n\nThe game checks your server's certificate: trust your server's ca.pem once on this PC (repack\\JOIN-A-FRIEND.md in the source, step 1). Start your server yourself, then press PLAY NOW.",
                "Для сервера на этом ПК выбран «This PC (own server)». Для сервера на другом ПК нажмите Add... на вкладке «Сервер».\n\nИгра проверяет сертификат сервера: один раз добавьте ca.pem вашего сервера в доверенные на этом ПК (repack\\JOIN-A-FRIEND.md в исходниках, шаг 1). Запустите сервер сами, затем нажмите ИГРАТЬ.");
            A("start.own.start", "This launcher connects to a server you run yourself, so it does not start one. Start your worldserver and bnetserver, then press PLAY NOW.",
                "Этот лаунчер подключается к серверу, который вы запускаете сами, поэтому он не запускает сервер. Запустите worldserver и bnetserver, затем нажмите ИГРАТЬ.");
            A("start.join.start", "This launcher only joins friends' servers, so there is no server here to start.",
                "Этот лаунчер только подключается к серверам друзей, своего сервера здесь нет.");
            A("start.getrepack", "For your own server with bots, download the full repack. Open its download page now?",
                "Для своего сервера с ботами скачайте полный репак. Открыть страницу загрузки?");
            A("start.askinstall", "Install the repack now? It sets up your own server with bots on this PC (20 to 40 minutes, Windows asks for permission once).",
                "Установить репак сейчас? Он настроит свой сервер с ботами на этом ПК (20-40 минут, Windows один раз попросит разрешение).");
            A("moved.status",
                "This folder was moved (it was installed in {0}). Please run Install.cmd once.",
                "Эту папку перенесли (установка была в {0}). Пожалуйста, один раз запустите Install.cmd.");
            A("moved.ask",
                "This folder was moved. It was installed in {0} and is now in {1}.\n\nPlease run Install.cmd once in this folder. It keeps your characters and bots, and puts the new place into the server settings, the shortcuts and the certificate the game checks. Until then the server does not start.\n\nRun it now? (Windows asks for permission once.)",
                "Эту папку перенесли. Установка была в {0}, сейчас папка в {1}.\n\nПожалуйста, один раз запустите Install.cmd в этой папке. Ваши персонажи и боты сохранятся, а новое место будет записано в настройки сервера, ярлыки и сертификат, который проверяет игра. До этого сервер не запустится.\n\nЗапустить сейчас? (Windows один раз попросит разрешение.)");
            A("join.title", "Join a friend", "Подключиться к другу");
            A("join.head", "Paste your friend's join code", "Вставьте код друга");
            A("join.what",
                "Your friend's launcher shows the code under Settings, Host for friends. It finds their server and sets up everything here.",
                "Лаунчер друга показывает код в «Настройки», «Игра с друзьями». По нему лаунчер найдёт сервер и всё настроит сам.");
            A("join.go", "Join", "Подключиться");
            A("join.play", "Done", "Готово");
            A("join.manual", "Type the details by hand...", "Ввести данные вручную...");
            A("join.safety",
                "Your friend's server certificate is checked against the code and trusted only for names under actual.battle.net, so it cannot vouch for any other website. Removing the server later removes the certificate too.",
                "Сертификат сервера друга сверяется с кодом и принимается только для имён в actual.battle.net, поэтому он не может подтверждать никакие другие сайты. Если позже удалить сервер, сертификат тоже удалится.");
            A("join.nogame",
                "Your WoW Forever game was not found on this PC. Close this window, open Settings and press Browse... to choose the game folder (the one with _forever_ in it), then press PLAY NOW. Log in with the account your friend made for you.",
                "Игра WoW Forever на этом ПК не найдена. Закройте это окно, откройте «Настройки» и нажмите «Обзор...», чтобы выбрать папку игры (в ней есть папка _forever_), затем нажмите «ИГРАТЬ». Входите с учётной записью, которую создал для вас друг.");
            A("join.account",
                "Log in with the account your friend made for you on their server. Press PLAY NOW with the server picked on the right.",
                "Входите с учётной записью, которую друг создал вам на своём сервере. Выберите сервер справа и нажмите «ИГРАТЬ».");
            A("join.step.find", "Looking for {0}...", "Ищу {0}...");
            A("join.step.ports", "Checking the game ports...", "Проверяю игровые порты...");
            A("join.step.trust", "Trusting your friend's certificate (Windows asks for permission)...",
                "Добавляю сертификат друга (Windows попросит разрешение)...");
            A("join.done", "\"{0}\" is added and picked", "«{0}» добавлен и выбран");
            A("join.failed", "Could not join", "Не удалось подключиться");
            // The "WFB-" prefix in both texts is what users look for, so it must stay the same in
            // both languages.
            A("join.err.code", "That is not a join code. It starts with WFB- and comes from your friend's launcher (Settings, Host for friends).",
                "Это не код для входа. Он начинается с WFB- и берётся из лаунчера друга («Настройки», «Игра с друзьями»).");
            A("join.err.address", "That looks like an address, not a join code. Use Type the details by hand for an address.",
                "Это похоже на адрес, а не на код. Для адреса нажмите «Ввести данные вручную».");
            A("join.err.noanswer",
                "{0} does not answer at {1}. Is their server running and hosting turned on? If they are not in your home network, their router must forward TCP 1119, 8081 and 8085 to their PC.",
                "{0} не отвечает по адресу {1}. Сервер друга запущен и открыт для друзей? Если друг не в вашей домашней сети, его роутер должен перенаправлять TCP 1119, 8081 и 8085 на его ПК.");
            A("join.err.ports", "The login answers but port {0} does not: your friend's firewall or router lets only part of the game in.",
                "Вход отвечает, а порт {0} нет: брандмауэр или роутер друга пропускает игру только частично.");
            A("join.err.cert", "Your friend's server certificate was not accepted: {0}", "Сертификат сервера друга не принят: {0}");
            A("join.err.nochain", "the server sent no certificate authority", "сервер не прислал центр сертификации");
            A("join.err.otherca", "it is not the one in the code (an old code, or another server at that address)", "это не тот, что в коде (старый код или другой сервер по этому адресу)");
            A("join.err.badcert", "it could not be read", "его не удалось прочитать");
            A("join.err.notca", "it is not a certificate authority", "это не центр сертификации");
            A("join.err.unlimited", "it is not limited to actual.battle.net, so it is never trusted", "он не ограничен actual.battle.net, поэтому ему не доверяют");
            A("join.err.notsigned", "the server certificate is not signed by it", "сертификат сервера подписан не им");
            A("join.err.leafname", "the server's name is not under actual.battle.net", "имя сервера не в actual.battle.net");
            A("join.err.declined", "The certificate was not trusted, so the game could not log in. Press Join to ask again.",
                "Сертификату не доверились, поэтому игра не сможет войти. Нажмите «Подключиться», чтобы спросить снова.");
            A("join.err.trust", "Windows did not add the certificate (permission refused?). Press Join to try again.",
                "Windows не добавила сертификат (отказано в разрешении?). Нажмите «Подключиться», чтобы повторить.");
            // {1} is a fingerprint shown as-is. The text does not format it.
            A("join.ask.trust", "Trust the server \"{0}\"?\n\nIts certificate is the one in the code your friend gave you (fingerprint {1}). It can vouch only for names under actual.battle.net, never for other websites.\n\nWindows asks for permission once.",
                "Доверять серверу «{0}»?\n\nЕго сертификат совпадает с кодом от друга (отпечаток {1}). Он может подтверждать только имена в actual.battle.net и никогда другие сайты.\n\nWindows один раз попросит разрешение.");
            A("add.ca.ask", "Trust the certificate of \"{0}\" on this PC?\n\nThe game checks the server's certificate and drops the connection when this PC does not trust it. This one came from the server's login port (fingerprint {1}). It can vouch only for names under actual.battle.net, never for other websites.\n\nSay yes only for a server you know (your own on another PC, or a friend's). Windows asks for permission once.",
                "Доверять сертификату «{0}» на этом ПК?\n\nИгра проверяет сертификат сервера и обрывает соединение, если этот ПК ему не доверяет. Этот сертификат получен с порта входа сервера (отпечаток {1}). Он может подтверждать только имена в actual.battle.net и никогда другие сайты.\n\nОтвечайте «да» только для знакомого сервера (своего на другом ПК или сервера друга). Windows один раз попросит разрешение.");
            A("add.ca.noanswer", "The server was added, but its certificate could not be read: {0} port {1} did not answer ({2}).\n\nThe game checks that certificate. Start the server, then remove this entry and add it again, or trust the server's certs\\ca.pem on this PC by hand.",
                "Сервер добавлен, но его сертификат не прочитан: {0}, порт {1} не ответил ({2}).\n\nИгра проверяет этот сертификат. Запустите сервер, затем удалите эту запись и добавьте снова, или вручную добавьте certs\\ca.pem сервера в доверенные на этом ПК.");
            // Only {1} comes first here and {0} follows later. Both arguments must still be passed
            // in numeric order.
            A("add.ca.bad", "The server was added, but its certificate is not one the launcher trusts for you: {1}\n\nIf \"{0}\" is your own server, trust its certs\\ca.pem on this PC by hand.",
                "Сервер добавлен, но лаунчер не может доверить его сертификат: {1}\n\nЕсли «{0}» ваш собственный сервер, вручную добавьте его certs\\ca.pem в доверенные на этом ПК.");
            // {0} is the name in the certificate and {1} is the portal name typed. {0} appears
            // twice.
            A("add.ca.portal", "The server's certificate is for {0}, but the portal name you entered is {1}: the game will refuse it. Remove this entry and add it again with {0}.",
                "Сертификат сервера выдан для {0}, а введённое имя портала {1}: игра его не примет. Удалите эту запись и добавьте снова с {0}.");
            A("add.ca.trustfail", "Windows did not add the certificate (permission refused?). Remove this entry and add it again to retry.",
                "Windows не добавила сертификат (отказано в разрешении?). Удалите эту запись и добавьте снова, чтобы повторить.");
        }

        public static string T(string key)
        {
            string[] m;
            // An unknown key returns the key itself, so a typo shows on screen instead of
            // crashing. A null key is different: Dictionary.TryGetValue throws
            // ArgumentNullException for it.
            if (!Text.TryGetValue(key, out m)) return key;
            // Russian is used only when the entry has a second text and that text is not empty.
            // Otherwise English is shown, so a half-translated entry still works.
            if (Code == "ru" && m.Length > 1 && !string.IsNullOrEmpty(m[1])) return m[1];
            return m[0];
        }

        /// <summary>
        /// This always returns the English text and ignores Code. Unknown keys come back unchanged,
        /// just as in T.
        /// </summary>
        public static string English(string key)
        {
            string[] m;
            if (!Text.TryGetValue(key, out m)) return key;
            return m[0];
        }

        /// <summary>
        /// A call with only a key binds to T(string) above, not to this overload with an empty
        /// array. Placeholders are numbered by position, so arguments must come in the order of the
        /// English text. In "build.ask", for example, {0} is the path and {4} is the question.
        /// </summary>
        public static string T(string key, params object[] args)
        {
            // A bad call returns the unformatted text with its braces instead of throwing. For
            // example, "status.ms" called with no arguments shows "{0} ms". A null argument array
            // is caught the same way. A text meant to show a literal brace would have to double
            // it.
            try { return string.Format(T(key), args); }
            catch (Exception) { return T(key); }
        }

        public static void Set(string code)
        {
            // Any value but "ru", including null or "RU", falls back to "en". Later T calls pick
            // up the change, but texts already shown keep their old language.
            Code = code == "ru" ? "ru" : "en";
        }

        // Russian when Windows runs in Russian or the server has Russian
        // client data; English otherwise.
        public static string Guess(string serverDir)
        {
            // Any failure here falls through to English. Path.Combine throws on a null serverDir
            // or on invalid path characters, and both are caught.
            try
            {
                // The Windows display language is checked first, so a Russian Windows gets Russian
                // even when serverDir is null or bad.
                if (CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "ru") return "ru";
                // A relative serverDir is resolved against the process's current directory. Only
                // the folder's existence is checked, not what is inside it.
                if (Directory.Exists(Path.Combine(serverDir, "data\\dbc\\ruRU"))) return "ru";
            }
            catch (Exception) { }
            // This is reached when neither test finds Russian, and also when a test threw.
            return "en";
        }
    }
}
