/*
 * Holds every piece of user-facing text for two languages, Russian and English, in shared static
 * arrays, and keeps the language choice and an update-check choice as two marker files in the save
 * folder. Initialize must run first: it builds both file paths, reads the two flags from whether
 * the files exist, fills the arrays through SetText, and only then may check a remote version
 * string. The grammar helpers (NpcString, DiedTimeString, CoinString, WaveItToString) read RuLang
 * on each call, while the arrays keep whatever language SetText last wrote. Update unpacks an
 * embedded updater, starts it, and ends the process.
 */
using System;
using System.Reflection;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;

namespace Terraria
{
	/// <summary>
	/// All members are static, so the class acts as one process-wide store; every caller sees the
	/// same arrays and flags, and nothing here guards them against use from several threads at
	/// once.
	/// </summary>
	class RussianAssets
	{
		/// <summary>
		/// True when the Russian marker file existed at Initialize, or after SetRusLang or
		/// DelRusLang succeed. SetText and each helper method branch on it, so it must be set
		/// before SetText runs.
		/// </summary>
		public static bool RuLang = false;
		public static bool FormAlready = false;
		public static bool ErrorInput = false;
		public static bool IsFullScreen = false;
		
		/// <summary>
		/// Mirrors whether the update marker file at pathU exists. CheckVersion clears it, through
		/// DelUpdate, when the version request fails, so one failed check turns off later checks as
		/// well.
		/// </summary>
		public static bool ToogleUpdate = false;

		/// <summary>
		/// Compared with the text fetched by CheckVersion; only an exact, case-sensitive string
		/// match counts as "no newer version".
		/// </summary>
		public static string RuVer = "1.3.0.7 Рус 1.4.5.2";
		/// <summary>
		/// Stays empty unless CheckVersion finds a published version string that differs from
		/// RuVer, so a non-empty value is the signal that a different version exists.
		/// </summary>
		public static string NewVer = "";
		/// <summary>
		/// Full path of the Russian-language marker file; null until Initialize runs, so SetRusLang
		/// and DelRusLang depend on Initialize having been called.
		/// </summary>
		public static string path;
		/// <summary>
		/// Full path of the update marker file, built next to path in the same folder.
		/// </summary>
		public static string pathU;

		/// <summary>
		/// Set true only after a version download and parse finish without an exception, and false
		/// when CheckVersion fails; it stays false if CheckVersion never runs.
		/// </summary>
		public static bool IsNet = false;
		
		/// <summary>
		/// Each array is sized to one past the highest index SetText writes (24, 71, 80, 4 and 88),
		/// so adding a new string means enlarging the array and adding it to both language branches
		/// at the same index.
		/// </summary>
		public static string[] MenuText = new string[25];
		public static string[] ServerText = new string[72];
		public static string[] OtherText = new string[81];
		public static string[] AchievLabels = new string[5];
		/// <summary>
		/// AchievNames and AchievDescs are parallel: the same index gives one achievement's title
		/// and its description, from 1 to 88, with slot 0 used as a header entry.
		/// </summary>
		public static string[] AchievNames = new string[89];
		public static string[] AchievDescs = new string[89];
		
		/// <summary>
		/// Filled only in the Russian branch of SetText, with the adjective forms ending in -ая; in
		/// English mode these three arrays stay all null. Index 0 is never written, so usable
		/// indexes run from 1 to 83.
		/// </summary>
		public static string[] prefixW = new string[84];
		/// <summary>
		/// Same indexes as prefixW, holding the -ое adjective forms of the same words.
		/// </summary>
		public static string[] prefixN = new string[84];
		/// <summary>
		/// Same indexes again, holding the plural -ые forms; a given index means the same prefix in
		/// all three arrays.
		/// </summary>
		public static string[] prefixPL = new string[84];

		/// <summary>
		/// Must run before any other member is used, because it sets path and pathU, which the
		/// set/delete methods and CheckVersion depend on.
		/// </summary>
		public static void Initialize()
		{
			// The marker file's presence alone is the stored setting; its contents are never read
			// back.
			path = Main.SavePath + System.IO.Path.DirectorySeparatorChar + "set.ru";
			pathU = Main.SavePath + System.IO.Path.DirectorySeparatorChar + "update.ru";
			// Both flags are taken from the file system on each start, so a setting changed with
			// SetRusLang or SetUpdate persists only through its file.
			ToogleUpdate = File.Exists(pathU);
			RuLang = File.Exists(path);
			// Runs after RuLang is known so the arrays are filled in the chosen language; calling
			// it earlier would always load English.
			SetText();
			// The network request is made only when the user has the update marker file; otherwise
			// NewVer stays empty and IsNet stays false.
			if (ToogleUpdate) CheckVersion();
		}
		
		/// <summary>
		/// Downloads a small text document, pulls a version string out of it, and sets NewVer and
		/// IsNet. Any exception, from the network, the download or the regex, is caught and
		/// switches updates off for good by deleting the marker file.
		/// </summary>
		public static void CheckVersion()
		{
			try
			{
				System.Net.WebClient wc = new System.Net.WebClient();
				// Assigns a new WebProxy with no address instead of leaving the system default
				// proxy in place.
				wc.Proxy = new System.Net.WebProxy();
				// DownloadString blocks the calling thread until the whole response arrives or an
				// error is thrown, so Initialize waits on this request.
				string webData = wc.DownloadString("https://updates.example/updater.txt");
				// The lookbehind and lookahead keep the tags out of the match, and the lazy .*?
				// stops at the first closing tag; for input "<VER>1.2</VER>" the value is "1.2".
				// With no match, Value is an empty string, so NewVer ends up empty.
				NewVer = Regex.Match(webData, "(?<=<VER>).*?(?=</VER>)").Value;
				// Clearing NewVer on equality lets callers test only for an empty string instead
				// of comparing versions themselves.
				if (NewVer == RuVer) NewVer = "";
				IsNet = true;
			}
			catch
			{
				// DelUpdate deletes the marker file and also clears ToogleUpdate, so the next
				// start skips the check entirely.
				ToogleUpdate = false;
				DelUpdate();
				IsNet = false;
			}
		}

		/// <summary>
		/// Writes the embedded updater to updater.exe in the current working directory, starts it,
		/// and exits the process with code 0. Every exception is swallowed, so on any failure the
		/// game just keeps running.
		/// </summary>
		public static void Update()
		{
			try
			{
				// The relative name resolves against the current working directory, not against
				// SavePath or the executable's folder.
				if(File.Exists("updater.exe"))
					File.Delete("updater.exe");

				string resourceName = "TerrariaUpdater.exe";
				// Searches the resource names of Program's assembly for one ending in
				// TerrariaUpdater.exe; Array.Find returns null when none ends that way.
				string str = Array.Find(typeof(Program).Assembly.GetManifestResourceNames(), (string element) => element.EndsWith(resourceName));
				
				// With a null name GetManifestResourceStream throws, which the outer catch
				// absorbs, and nothing gets written.
				Stream manifestResourceStream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(str);
				try
				{
					// Sizes the buffer from the stream length so the resource can be copied into
					// memory and written with one WriteAllBytes call.
					byte[] buffer = new byte[manifestResourceStream.Length];
					manifestResourceStream.Read(buffer, 0, buffer.Length);
					File.WriteAllBytes("updater.exe", buffer);
				}
				finally
				{
					// The finally block disposes the stream even when the read or the write
					// throws.
					if (manifestResourceStream != null)
					{
						manifestResourceStream.Dispose();
					}
				}	
				// The updater starts as a separate process before this one quits.
				System.Diagnostics.Process.Start("updater.exe");
				// Ends the process straight away, so no code after an Update call runs and nothing
				// is saved by this method.
				System.Environment.Exit(0);
			}
			catch
			{
				
			}
		}


		/// <summary>
		/// Overwrites every text array with one language's strings, picked by RuLang at the moment
		/// of the call. Both branches write the same indexes, so callers read one index whatever
		/// the language; it has to be called again after RuLang changes for the arrays to follow.
		/// </summary>
		public static void SetText()
		{
				// Only this branch fills prefixW, prefixN and prefixPL; the English branch never
				// touches them.
				if(RuLang)
				{
					// MenuText indexes 0 to 24 correspond one to one with the English list below;
					// for example index 7 is the play button text in both.
					MenuText[0] = "Выбор игрока";
					MenuText[1] = "Назад";
					MenuText[2] = "Создать";
					MenuText[3] = "Из избранного";
					MenuText[4] = "В избранное";
					MenuText[5] = "Из облака";
					MenuText[6] = "В облако";
					MenuText[7] = "Играть";
					MenuText[8] = "Удалить";
					// Indexes 9 and 10 begin with a space because they are appended straight after
					// a number.
					MenuText[9] = " ОЗ";
					MenuText[10] = " ОМ";
					MenuText[11] = "Лёгкий";
					MenuText[12] = "Средний";
					MenuText[13] = "Сложный";
					MenuText[14] = "Достижения";
					MenuText[15] = "Настройки";
					MenuText[16] = "Приключения начинаются...";
					MenuText[17] = "(Обычная игра в Террарию)";
					MenuText[18] = "Удача и слава, друг.";
					MenuText[19] = "(Выше сложность — больше добыча)";
					MenuText[20] = "Обычный";
					MenuText[21] = "Экспертный";
					MenuText[22] = "Создан: ";
					MenuText[23] = "Выбор мира";
					MenuText[24] = "Эксперт";
				
					// Five category labels, indexes 0 to 4, in the same order as the English
					// labels.
					AchievLabels[0] = "Ничего";
					AchievLabels[1] = "Убийца";
					AchievLabels[2] = "Коллекционер";
					AchievLabels[3] = "Исследователь";
					AchievLabels[4] = "Дуэлянт";
				
					// Slot 0 has an empty name, and its description is a completion banner ending
					// in a space, so it reads as a prefix for other text.
					AchievNames[0] = "";
					AchievDescs[0] = "Достижение выполнено! ";
					
					AchievNames[1] = "Бревно!!";
					AchievDescs[1] = "Срубите первое дерево.";
					
					AchievNames[2] = "Нет бездомничеству";
					AchievDescs[2] = "Постройте дом, пригодный для заселения вашего первого поселенца, например гида.";
					
					AchievNames[3] = "Стоп! Время Молота!";
					AchievDescs[3] = "Смастерите или добудьте где-нибудь свой первый молот.";
					
					AchievNames[4] = "Ооо! Блестяшки!";
					AchievDescs[4] = "Добудьте свой первый самородок с помощью кирки.";
					
					AchievNames[5] = "Покоритель сердец";
					AchievDescs[5] = "Исследуйте глубины подземелья и разбейте своё первое кристальное сердце.";
					
					AchievNames[6] = "Тяжёлый металл";
					AchievDescs[6] = "Смастерите или добудьте где-нибудь железную или свинцовую наковальню.";
					
					AchievNames[7] = "Я есть Лут";
					AchievDescs[7] = "Отыщите золотой сундук в подземельях и посмотрите, что в нем лежит.";
					
					AchievNames[8] = "Звёздная сила";
					AchievDescs[8] = "Смастерите из упавших звёзд кристалл маны и воспользуйтесь им.";
					
					AchievNames[9] = "Держись крепче!";
					AchievDescs[9] = "Наденьте свой первый крюк-кошку.";
					
					AchievNames[10] = "Слежу за тобой";
					AchievDescs[10] = "Победите Глаз Ктулху, гигантский летающий демонический глаз, который может появиться только ночью.";
					
					AchievNames[11] = "Вдребезги!";
					AchievDescs[11] = "Используйте взрывчатку или ваш верный молот, чтобы разбить теневую сферу или багровое сердце в зловещих частях вашего мира";
					
					AchievNames[12] = "Кормилец червей";
					AchievDescs[12] = "Повергните пожирателя миров – здоровенного червя, обитающего в порче.";
					
					AchievNames[13] = "Мегамозг";
					AchievDescs[13] = "Победите Мозг Ктулху – огромный демонический мозг, который появляется в багрянце.";
					
					AchievNames[14] = "Где мой мёд?";
					AchievDescs[14] = "Исследуйте глубины джунглей в поисках огромного пчелиного улья.";
					
					AchievNames[15] = "Операция «Жало»";
					AchievDescs[15] = "Повергните королеву пчёл – пчелиную матку, обитающую в ульях джунглей.";
					
					AchievNames[16] = "Без костей";
					AchievDescs[16] = "Повергните Скелетрона – проклятого стража темницы.";
					
					AchievNames[17] = "Ограбление по-темницки";
					AchievDescs[17] = "Стащите ключ у обитателей темницы и откройте один из их золотых сундуков.";
					
					AchievNames[18] = "Здесь становится жарко";
					AchievDescs[18] = "Копайте глубже, пока не достигнете преисподней.";
					
					AchievNames[19] = "Шахтёр на обжарку";
					AchievDescs[19] = "Смастерите литую кирку из обжигающих материалов.";
					
					AchievNames[20] = "Всё ещё голодна";
					AchievDescs[20] = "Повергните Стену плоти – средоточие мира, восставшее после великого жертвоприношения.";
					
					AchievNames[21] = "Трудновато!";
					AchievDescs[21] = "Освободите древних духов света и тьмы из вашего мира, которые призовут более сильных существ и обогатят этот мир невероятными сокровищами (и радугой!).";
					
					AchievNames[22] = "Сгинь, нечисть!";
					AchievDescs[22] = "Уничтожьте демонический или багровый алтарь мощным святым молотом.";
					
					AchievNames[23] = "Блестит покруче!";
					AchievDescs[23] = "Добудьте мощную руду, которая недавно появилась в вашем мире.";
					
					AchievNames[24] = "Витая в облаках";
					AchievDescs[24] = "Наденьте крылья.";
					
					AchievNames[25] = "Здесь я босс";
					AchievDescs[25] = "Заполучите приманку для босса.";
					
					AchievNames[26] = "Ведро с гайками";
					AchievDescs[26] = "Повергните трёх механических исчадий тьмы: Близнецов, Уничтожителя и Скелетрона Прайма.";
					
					AchievNames[27] = "Дырку топокиркой";
					AchievDescs[27] = "Смастерите из освящённых слитков и эссенций трёх механических боссов тобур или топокирку.";
					
					AchievNames[28] = "Фотосинтез";
					AchievDescs[28] = "Добудьте хлорофит, органическую руду, находящуюся в темнейших уголках подземных джунглей.";
					
					AchievNames[29] = "Возьми от жизни всё";
					AchievDescs[29] = "Съешьте фрукт жизни, растущий в гуще травы подземных джунглей.";
					
					AchievNames[30] = "Великое южное цветоубийство";
					AchievDescs[30] = "Повергните Плантеру – здоровенное чудище из глубин джунглей.";
					
					AchievNames[31] = "Расхититель храмов";
					AchievDescs[31] = "Сломайте стены неприступного храма.";
					
					AchievNames[32] = "Ящщеровый идол";
					AchievDescs[32] = "Повергните голема – каменноликого идола племени ящщеров.";
					
					AchievNames[33] = "Разорение могил";
					AchievDescs[33] = "Заполучите редкую вещицу со сложного противника темницы.";
					
					AchievNames[34] = "Большой куш";
					AchievDescs[34] = "Откройте особым ключом один из больших таинственных сундуков темницы.";
					
					AchievNames[35] = "Вот это улов!";
					AchievDescs[35] = "Победите герцога Рыбокрыла, мутанта, терроризирующего океаны.";
					
					AchievNames[36] = "Навязчивая преданность";
					AchievDescs[36] = "Повергните сектанта-старейшину – фанатичного лидера культа из темницы.";
					
					AchievNames[37] = "Звёздная погибель";
					AchievDescs[37] = "Повергните четыре небесные башни.";
					
					AchievNames[38] = "Чемпион Террарии";
					AchievDescs[38] = "Повергните Лунного Повелителя.";
					
					AchievNames[39] = "Кровавая баня";
					AchievDescs[39] = "Выживите во время кровавой луны – ночного события, в котором реки наполняются кровью, а монстры роятся толпами.";
					
					AchievNames[40] = "Скользкий шиноби";
					AchievDescs[40] = "Повергните короля слизней – владыку всех слизней.";
					
					AchievNames[41] = "Спекулянт гоблинов";
					AchievDescs[41] = "Остановите нашествие гоблинов – сброд из кучки грубых, неотёсанных воинов с заострёнными ушами и их тёмных магов.";
					
					AchievNames[42] = "Прогулка по доске";
					AchievDescs[42] = "Остановите нашествие пиратов – кучку грабителей, пришедших за ваших добром... и вашей жизнью!";
					
					AchievNames[43] = "Погасить солнце";
					AchievDescs[43] = "Переживите солнечное затмение – день темнее ночи, наполненный ужасными созданиями.";
					
					AchievNames[44] = "За окном уже бандиты!";
					AchievDescs[44] = "Остановите морозный легион – весёлое семейство маниакальных снеговиков-мафиози.";
					
					AchievNames[45] = "Торговец шапочками из фольги";
					AchievDescs[45] = "Остановите нашествие марсиан – существ, пришедших извне и готовых забраться к вам в мозг дабы исследовать ваши самые потаённые желания.";
					
					AchievNames[46] = "Зловещий урожай";
					AchievDescs[46] = "Доживите до 15-й волны тыквенной луны, где зло сокрыто среди осеннего урожая.";
					
					AchievNames[47] = "Леденящий крик";
					AchievDescs[47] = "Достигните 15-ой волны ледяной луны, когда праздничное веселье быстро переходит в настоящее безумие.";
					
					AchievNames[48] = "Липкое положение";
					AchievDescs[48] = "Выживите во время слизневого дождя, когда желеобразные существа сыпятся с небес.";
					
					AchievNames[49] = "Агент по недвижимости";
					AchievDescs[49] = "Заселите в вашем мире всех возможных поселенцев.";
					
					AchievNames[50] = "Только не пчёлы!";
					AchievDescs[50] = "Вооружитесь пчеломётом, будучи полностью экипированным в пчелиную броню.";
					
					AchievNames[51] = "Джиперс Криперс";
					AchievDescs[51] = "Залезьте в паучью нору в глубинах земли.";
					
					AchievNames[52] = "Фанкитаун";
					AchievDescs[52] = "Постройте или обнаружьте поле со светящимися грибами на поверхности.";
					
					AchievNames[53] = "На орбите";
					AchievDescs[53] = "Отсюда вы можете двигаться только вниз!";
					
					AchievNames[54] = "Нижний предел";
					AchievDescs[54] = "Единственный путь – наверх!";
					
					AchievNames[55] = "Мехорубка";
					AchievDescs[55] = "Сразитесь одновременно с Близнецами, Уничтожителем и Скелетроном Праймом и одержите победу.";
					
					AchievNames[56] = "Тур-де-Желатин";
					AchievDescs[56] = "Убейте все виды слизней!";
					
					AchievNames[57] = "Стиляга";
					AchievDescs[57] = "Экипируйте броню или одежду во всех три слота одежды.";
					
					AchievNames[58] = "Транспортное происшествие";
					AchievDescs[58] = "Переехать противника вагонеткой.";
					
					AchievNames[59] = "Бульдозер";
					AchievDescs[59] = "Разрушьте 10 000 блоков.";
					
					AchievNames[60] = "Существует тот, кого зовут...";
					AchievDescs[60] = "Убить Тима.";
					
					AchievNames[61] = "Обманщица дураков";
					AchievDescs[61] = "Убейте нимфу.";
					
					AchievNames[62] = "Меч героя";
					AchievDescs[62] = "Заполучите клинок Земли, выкованный из превосходных клинков света и тьмы.";
					
					AchievNames[63] = "Пруха";
					AchievDescs[63] = "Выживите после падения с большой высоты, оставшись с низким уровнем здоровья.";
					
					AchievNames[64] = "В направлении броска";
					AchievDescs[64] = "Бросьте йо-йо.";
					
					AchievNames[65] = "Крепкий краситель";
					AchievDescs[65] = "Поместите красители во все возможные слоты, предназначенные для них.";
					
					AchievNames[66] = "Бросок";
					AchievDescs[66] = "Заполучите «Террарийца».";
					
					AchievNames[67] = "Частый пациент";
					AchievDescs[67] = "Потратьте свыше 1 золотой монеты на лечение у медсестры.";
					
					AchievNames[68] = "Кавалерия";
					AchievDescs[68] = "Воспользуйтесь средством передвижения.";
					
					AchievNames[69] = "Просто потрясающе";
					AchievDescs[69] = "Заполучите мини-акулу.";
					
					AchievNames[70] = "Пока смерть не разлучит нас...";
					AchievDescs[70] = "Убейте жениха.";
					
					AchievNames[71] = "Археолог";
					AchievDescs[71] = "Убейте доктора Бонса.";
					
					AchievNames[72] = "Милашка в розовом";
					AchievDescs[72] = "Убейте Пинки.";
					
					AchievNames[73] = "Радуга и единороги";
					AchievDescs[73] = "Стреляйте из радужной пушки верхом на единороге.";
					
					AchievNames[74] = "Вы и армия?";
					AchievDescs[74] = "Соберите под своим командованием девять последователей одновременно.";
					
					AchievNames[75] = "Призмант";
					AchievDescs[75] = "Заполучите радужный жезл.";
					
					AchievNames[76] = "Оно разговаривает?!";
					AchievDescs[76] = "Постройте дом в грибном биоме и заселите в него трюфеля.";
					
					AchievNames[77] = "Смотри под ноги!";
					AchievDescs[77] = "Станьте жертвой опасной ловушки подземелья.";
					
					AchievNames[78] = "Призёр марафона";
					AchievDescs[78] = "Пройдите в общей сложности 26,2 мили пешком.";
					
					AchievNames[79] = "Славная золотая удочка";
					AchievDescs[79] = "Получите золотую удочку.";
					
					AchievNames[80] = "Прислужник";
					AchievDescs[80] = "Выполните для рыбака ваше 1-е задание.";
					
					AchievNames[81] = "Любезный труженик";
					AchievDescs[81] = "Выполните для рыбака ваше 10-е задание.";
					
					AchievNames[82] = "Послушная обезьянка";
					AchievDescs[82] = "Выполните для рыбака ваше 25-е задание.";
					
					AchievNames[83] = "Рыбной форсаж";
					AchievDescs[83] = "Выполните для рыбака ваше 50-е задание.";
					
					AchievNames[84] = "Верховный помощник-служитель!";
					AchievDescs[84] = "Выполните для рыбака 200 заданий.";
					
					AchievNames[85] = "Выше некуда";
					AchievDescs[85] = "Достигните максимально возможного запаса здоровья и маны без аксессуаров и бафов.";
					
					AchievNames[86] = "Чистильщик миров";
					AchievDescs[86] = "Победите каждого босса Террарии.";
					
					AchievNames[87] = "Ты сможешь!";
					AchievDescs[87] = "Переживите своим персонажем первую ночь.";
					
					AchievNames[88] = "Этот наряд вам идёт";
					AchievDescs[88] = "Наденьте броню во все три слота: на голову, грудь и ноги.";
		
					// ServerText holds console prompts and messages; several entries end in a
					// space or colon because a value is appended after them.
					ServerText[0] = "Сервер Террарии: ";
					// The tab characters line up the command name and its description in console
					// columns; keep the tabs when translating.
					ServerText[1] = "n\t\tНовый мир";
					ServerText[2] = "d <number>\tУдалить мир";
					ServerText[3] = "Выберите мир: ";
					ServerText[4] = "Действительно удалить ";
					ServerText[5] = "Максимальное число игроков (enter для 8): ";
					ServerText[6] = "Порт сервера (enter для 7777): ";
					ServerText[7] = "Автоматическая переадресация портов? (y/n): ";
					ServerText[8] = "Пароль сервера (enter - без пароля): ";
					ServerText[9] = "1\tМаленький";
					ServerText[10] = "2\tСредний";
					ServerText[11] = "3\tБольшой";
					ServerText[12] = "Выберите размер: ";
					ServerText[13] = "1\tОбычный";
					ServerText[14] = "2\tЭксперт";
					ServerText[15] = "Выберите сложность мира: ";
					ServerText[16] = "Введите название мира: ";
					ServerText[17] = "Порт сервера: ";
					ServerText[18] = "Введите 'help' чтобы увидеть весь список команд.";
					ServerText[19] = "Доступные команды:";
					ServerText[20] = " Показать весь список доступных команд.";
					ServerText[21] = " Показать список игроков.";
					ServerText[22] = " Очистить консоль.";
					ServerText[23] = " Выключить сервер с сохранением.";
					ServerText[24] = " Выключить сервер без сохранения.";
					ServerText[25] = " Сохранить игровой мир.";
					ServerText[26] = "kick <игрок> \t Исключить игрока.";
					ServerText[27] = "ban <игрок> \t Забанить игрока.";
					ServerText[28] = "password\t Показать пароль.";
					ServerText[29] = "password <пар.>\t Изменить пароль.";
					ServerText[30] = " Отобразить версию сервера.";
					ServerText[31] = " Отобразить текущее время на сервере.";
					ServerText[32] = " Отобразить порт сервера.";
					ServerText[33] = "maxplayers\t Отобразить максимальное кол-во игроков.";
					ServerText[34] = "say <текст>\t Отправить сообщение.";
					ServerText[35] = " Отобразить привествие.";
					ServerText[36] = "motd <текст>\t Изменить приветствие.";
					ServerText[37] = " Изменить время на рассвет.";
					ServerText[38] = " Изменить время на полдень.";
					ServerText[39] = " Изменить время на сумерки.";
					ServerText[40] = " Изменить время на полночь.";
					ServerText[41] = " Обработать всю жидкость.";
					ServerText[42] = "Жидкость уже обработана";
					ServerText[43] = "Время: ";
					ServerText[44] = "Максимум игроков: ";
					ServerText[45] = "Порт: ";
					ServerText[46] = "Нет подключенных игроков.";
					ServerText[47] = "Подключен один игрок.";
					ServerText[48] = " подключены.";
					ServerText[49] = "Добро пожаловать в мир ";
					ServerText[50] = "MOTD: ";
					ServerText[51] = "Пароль не установлен.";
					ServerText[52] = "Пароль: ";
					ServerText[53] = "Пароль отключен.";
					ServerText[54] = "Пароль: ";
					ServerText[55] = "Используйте: say <сообщение>";
					ServerText[56] = "<Сервер> ";
					ServerText[57] = "Используйте: kick <имя игрока>";
					ServerText[58] = "Исключен.";
					ServerText[59] = "Используйте: ban <имя игрока>";
					ServerText[60] = "Забанен.";
					ServerText[61] = "Неизвестная команда.";
					ServerText[62] = " подключается...";
					ServerText[63] = "Подключение к ";
					ServerText[64] = "Сервер найден";
					ServerText[65] = "Отправка данных игрока...";
					ServerText[66] = "Получение информции о мире";
					ServerText[67] = "Получение данных сервера";
					ServerText[68] = ": Завершено!";
					ServerText[69] = "Соединение потеряно";
					ServerText[70] = "Запуск сервера...";
					ServerText[71] = "Сервер запущен";
		
					// The same prefix word appears under several indexes (for example 8 and 22);
					// each index is still its own entry and must not be merged.
					prefixW[1] = "Большая";
					prefixW[2] = "Массивная";
					prefixW[3] = "Опасная";
					prefixW[4] = "Свирепая";
					prefixW[5] = "Острая";
					prefixW[6] = "Заостренная";
					prefixW[7] = "Крошечная";
					prefixW[8] = "Ужасная";
					prefixW[9] = "Маленькая";
					prefixW[10] = "Тупая";
					prefixW[11] = "Злосчастная";
					prefixW[12] = "Громоздкая";
					prefixW[13] = "Позорная";
					prefixW[14] = "Тяжёлая";
					prefixW[15] = "Лёгкая";
					prefixW[16] = "Прицельная";
					prefixW[17] = "Скоростная";
					prefixW[18] = "Стремительная";
					prefixW[19] = "Пугающая";
					prefixW[20] = "Смертоносная";
					prefixW[21] = "Стойкая";
					prefixW[22] = "Ужасная";
					prefixW[23] = "Вялая";
					prefixW[24] = "Неудобная";
					prefixW[25] = "Мощная";
					prefixW[26] = "Мистическая";
					prefixW[27] = "Искусная";
					prefixW[28] = "Мастерская";
					prefixW[29] = "Неумелая";
					prefixW[30] = "Неотёсанная";
					prefixW[31] = "Сумасшедшая";
					prefixW[32] = "Интенсивная";
					prefixW[33] = "Запрещённая";
					prefixW[34] = "Небесная";
					prefixW[35] = "Яростная";
					prefixW[36] = "Острая";
					prefixW[37] = "Превосходная";
					prefixW[38] = "Сильная";
					prefixW[39] = "Сломанная";
					prefixW[40] = "Повреждённая";
					prefixW[41] = "Поддельная";
					prefixW[42] = "Быстрая";
					prefixW[43] = "Смертоносная";
					prefixW[44] = "Проворная";
					prefixW[45] = "Шустрая";
					prefixW[46] = "Убийственная";
					prefixW[47] = "Медленная";
					prefixW[48] = "Вялая";
					prefixW[49] = "Ленивая";
					prefixW[50] = "Раздражающая";
					prefixW[51] = "Противная";
					prefixW[52] = "Маниакальная";
					prefixW[53] = "Пагубная";
					prefixW[54] = "Крепкая";
					prefixW[55] = "Противная";
					prefixW[56] = "Слабая";
					prefixW[57] = "Безжалостная";
					prefixW[58] = "Бешеная";
					prefixW[59] = "Божественная";
					prefixW[60] = "Демоническая";
					prefixW[61] = "Страстная";
					prefixW[62] = "Жёсткая";
					prefixW[63] = "Защитная";
					prefixW[64] = "Бронированная";
					prefixW[65] = "Оберегающая";
					prefixW[66] = "Тайная";
					prefixW[67] = "Точная";
					prefixW[68] = "Счастливая";
					prefixW[69] = "Зазубренная";
					prefixW[70] = "Шипованная";
					prefixW[71] = "Сердитая";
					prefixW[72] = "Угрожающая";
					prefixW[73] = "Юркая";
					prefixW[74] = "Рассекающая";
					prefixW[75] = "Стремительная";
					prefixW[76] = "Быстрая";
					prefixW[77] = "Дикая";
					prefixW[78] = "Опрометчивая";
					prefixW[79] = "Бесстрашная";
					prefixW[80] = "Жестокая";
					prefixW[81] = "Легендарная";
					prefixW[82] = "Нереальная";
					prefixW[83] = "Мифическая";
		
					// Index for index, these match prefixW, with only the ending changed.
					prefixN[1] = "Большое";
					prefixN[2] = "Массивное";
					prefixN[3] = "Опасное";
					prefixN[4] = "Свирепое";
					prefixN[5] = "Острое";
					prefixN[6] = "Заостренное";
					prefixN[7] = "Крошечное";
					prefixN[8] = "Ужасное";
					prefixN[9] = "Маленькое";
					prefixN[10] = "Тупое";
					prefixN[11] = "Злосчастное";
					prefixN[12] = "Громоздкое";
					prefixN[13] = "Позорное";
					prefixN[14] = "Тяжёлое";
					prefixN[15] = "Лёгкое";
					prefixN[16] = "Прицельное";
					prefixN[17] = "Скоростное";
					prefixN[18] = "Стремительное";
					prefixN[19] = "Пугающее";
					prefixN[20] = "Смертоносное";
					prefixN[21] = "Стойкое";
					prefixN[22] = "Ужасное";
					prefixN[23] = "Вялое";
					prefixN[24] = "Неудобное";
					prefixN[25] = "Мощное";
					prefixN[26] = "Мистическое";
					prefixN[27] = "Искусное";
					prefixN[28] = "Мастерское";
					prefixN[29] = "Неумелое";
					prefixN[30] = "Неотёсанное";
					prefixN[31] = "Сумасшедшое";
					prefixN[32] = "Интенсивное";
					prefixN[33] = "Запрещённое";
					prefixN[34] = "Небесное";
					prefixN[35] = "Яростное";
					prefixN[36] = "Острое";
					prefixN[37] = "Превосходное";
					prefixN[38] = "Сильное";
					prefixN[39] = "Сломанное";
					prefixN[40] = "Повреждённое";
					prefixN[41] = "Поддельное";
					prefixN[42] = "Быстрое";
					prefixN[43] = "Смертоносное";
					prefixN[44] = "Проворное";
					prefixN[45] = "Шустрое";
					prefixN[46] = "Убийственное";
					prefixN[47] = "Медленное";
					prefixN[48] = "Вялое";
					prefixN[49] = "Ленивое";
					prefixN[50] = "Раздражающее";
					prefixN[51] = "Противное";
					prefixN[52] = "Маниакальное";
					prefixN[53] = "Пагубное";
					prefixN[54] = "Крепкое";
					prefixN[55] = "Противное";
					prefixN[56] = "Слабое";
					prefixN[57] = "Безжалостное";
					prefixN[58] = "Бешеное";
					prefixN[59] = "Божественное";
					prefixN[60] = "Демоническое";
					prefixN[61] = "Страстное";
					prefixN[62] = "Жёсткое";
					prefixN[63] = "Защитное";
					prefixN[64] = "Бронированное";
					prefixN[65] = "Оберегающее";
					prefixN[66] = "Тайное";
					prefixN[67] = "Точное";
					prefixN[68] = "Счастливое";
					prefixN[69] = "Зазубренное";
					prefixN[70] = "Шипованное";
					prefixN[71] = "Сердитое";
					prefixN[72] = "Угрожающее";
					prefixN[73] = "Юркое";
					prefixN[74] = "Рассекающее";
					prefixN[75] = "Стремительное";
					prefixN[76] = "Быстрое";
					prefixN[77] = "Дикое";
					prefixN[78] = "Опрометчивое";
					prefixN[79] = "Бесстрашное";
					prefixN[80] = "Жестокое";
					prefixN[81] = "Легендарное";
					prefixN[82] = "Нереальное";
					prefixN[83] = "Мифическое";
						
					// Plural forms; index 31 here and in prefixW spell the stem one way while
					// prefixN index 31 spells it another.
					prefixPL[1] = "Большие";
					prefixPL[2] = "Массивные";
					prefixPL[3] = "Опасные";
					prefixPL[4] = "Свирепые";
					prefixPL[5] = "Острые";
					prefixPL[6] = "Заостренные";
					prefixPL[7] = "Крошечные";
					prefixPL[8] = "Ужасные";
					prefixPL[9] = "Маленькие";
					prefixPL[10] = "Тупые";
					prefixPL[11] = "Злосчастные";
					prefixPL[12] = "Громоздкие";
					prefixPL[13] = "Позорные";
					prefixPL[14] = "Тяжёлые";
					prefixPL[15] = "Лёгкие";
					prefixPL[16] = "Прицельные";
					prefixPL[17] = "Скоростные";
					prefixPL[18] = "Стремительные";
					prefixPL[19] = "Пугающие";
					prefixPL[20] = "Смертоносные";
					prefixPL[21] = "Стойкие";
					prefixPL[22] = "Ужасные";
					prefixPL[23] = "Вялые";
					prefixPL[24] = "Неудобные";
					prefixPL[25] = "Мощные";
					prefixPL[26] = "Мистические";
					prefixPL[27] = "Искусные";
					prefixPL[28] = "Мастерские";
					prefixPL[29] = "Неумелые";
					prefixPL[30] = "Неотёсанные";
					prefixPL[31] = "Сумасшедшие";
					prefixPL[32] = "Интенсивные";
					prefixPL[33] = "Запрещённые";
					prefixPL[34] = "Небесные";
					prefixPL[35] = "Яростные";
					prefixPL[36] = "Острые";
					prefixPL[37] = "Превосходные";
					prefixPL[38] = "Сильные";
					prefixPL[39] = "Сломанные";
					prefixPL[40] = "Повреждённые";
					prefixPL[41] = "Поддельные";
					prefixPL[42] = "Быстрые";
					prefixPL[43] = "Смертоносные";
					prefixPL[44] = "Проворные";
					prefixPL[45] = "Шустрые";
					prefixPL[46] = "Убийственные";
					prefixPL[47] = "Медленные";
					prefixPL[48] = "Вялые";
					prefixPL[49] = "Ленивые";
					prefixPL[50] = "Раздражающие";
					prefixPL[51] = "Противные";
					prefixPL[52] = "Маниакальные";
					prefixPL[53] = "Пагубные";
					prefixPL[54] = "Крепкие";
					prefixPL[55] = "Противные";
					prefixPL[56] = "Слабые";
					prefixPL[57] = "Безжалостные";
					prefixPL[58] = "Бешеные";
					prefixPL[59] = "Божественные";
					prefixPL[60] = "Демонические";
					prefixPL[61] = "Страстные";
					prefixPL[62] = "Жёсткие";
					prefixPL[63] = "Защитные";
					prefixPL[64] = "Бронированные";
					prefixPL[65] = "Оберегающие";
					prefixPL[66] = "Тайные";
					prefixPL[67] = "Точные";
					prefixPL[68] = "Счастливые";
					prefixPL[69] = "Зазубренные";
					prefixPL[70] = "Шипованные";
					prefixPL[71] = "Сердитые";
					prefixPL[72] = "Угрожающие";
					prefixPL[73] = "Юркие";
					prefixPL[74] = "Рассекающие";
					prefixPL[75] = "Стремительные";
					prefixPL[76] = "Быстрые";
					prefixPL[77] = "Дикие";
					prefixPL[78] = "Опрометчивые";
					prefixPL[79] = "Бесстрашные";
					prefixPL[80] = "Жестокие";
					prefixPL[81] = "Легендарные";
					prefixPL[82] = "Нереальные";
					prefixPL[83] = "Мифические";
				
					// OtherText mixes whole messages with fragments that are joined to other text,
					// such as unit suffixes 8 to 10 and 24, 25 and 37.
					OtherText[0] = "Принудительная обработка жидкости.";
					OtherText[1] = "Жидкость обработана.";
					OtherText[2] = "Прическа";
					OtherText[3] = "Изменить";
					OtherText[4] = "Пока";
					OtherText[5] = "Точка возрождения удалена!";
					OtherText[6] = "Точка возрождения установлена!";
					OtherText[7] = "Список создаваемых предметов";
					OtherText[8] = " с";
					OtherText[9] = " м";
					OtherText[10] = " ч";
					OtherText[11] = "Разложить по ближайшим сундукам";
					OtherText[12] = "Кровать была разрушена.";
					OtherText[13] = "Время: ";
					OtherText[14] = "Купить";
					OtherText[15] = "Телепорт к игроку ";
					OtherText[16] = "Эндрю";
					OtherText[17] = "Потеряно: ";
					OtherText[18] = "% навыка рыбной ловли";
					OtherText[19] = "Необходима наживка для ловли рыбы";
					OtherText[20] = "% качества наживки";
					// Indexes 21 and 22 are two gendered forms of the same verb in Russian, while
					// both English entries are identical.
					OtherText[21] = " умер ";
					OtherText[22] = " умерла ";
					OtherText[23] = " назад";
					OtherText[24] = " м/c западный)";
					OtherText[25] = " м/c восточный)";
					OtherText[26] = "Обнаружено: ";
					OtherText[27] = "Нет сокровищ рядом";
					OtherText[28] = " к бонусу рыбной ловли";
					OtherText[29] = " Опасность!";
					OtherText[30] = "Нет редких существ рядом";
					OtherText[31] = " противн. рядом!";
					OtherText[32] = "1 противник рядом!";
					OtherText[33] = "Нет противников рядом";
					OtherText[34] = "Счетчик убийств недоступен";
					OtherText[35] = " урона в секунду";
					OtherText[36] = "Нет";
					OtherText[37] = " м/с";
					OtherText[38] = "Центр";
					OtherText[39] = "' на запад";
					OtherText[40] = "' на восток";
					OtherText[41] = "Уровень";
					OtherText[42] = "космос";
					OtherText[43] = "поверхность";
					OtherText[44] = "подземелья";
					OtherText[45] = "пещеры";
					OtherText[46] = "преисподняя";
					OtherText[47] = "Ясно";
					OtherText[48] = "Переменная облачность";
					OtherText[49] = "Облачно";
					OtherText[50] = "Преимущественно облачно";
					OtherText[51] = "Пасмурно";
					OtherText[52] = "Моросит";
					OtherText[53] = "Дождь";
					OtherText[54] = "Ливень";
					OtherText[55] = "Полнолуние";
					OtherText[56] = "Убывающая луна";
					OtherText[57] = "Последняя четверть";
					OtherText[58] = "Старая луна";
					OtherText[59] = "Новолуние";
					OtherText[60] = "Молодая луна";
					OtherText[61] = "Первая четверть";
					OtherText[62] = "Прибывающая луна";
					OtherText[63] = "Первая волна: ";
					OtherText[64] = " и ";
					OtherText[65] = "Волна ";
					OtherText[66] = "Завершено ";
					OtherText[67] = ", и ";
					OtherText[68] = "!";
					OtherText[69] = "Побеждено ";
					OtherText[70] = " существ: ";
					// As with 21 and 22, indexes 71 and 72 are two gendered forms in Russian and
					// the same phrase in English.
					OtherText[71] = " победил ";
					OtherText[72] = " победила ";
					OtherText[73] = "повержена!";
					OtherText[74] = "пробудилась!";
					OtherText[75] = "Недостаточно воды!";
					OtherText[76] = "Любая";
					OtherText[77] = " на ";
					OtherText[78] = " для аксессуара";
					OtherText[79] = "Экспертный предмет";
					OtherText[80] = "Подключение";
			}
			else
			{
				// English fallback, also used whenever the Russian marker file is missing.
				MenuText[0] = "Select Player";
				MenuText[1] = "Back";
				MenuText[2] = "New";
				MenuText[3] = "Unfavorite";
				MenuText[4] = "Favorite";
				MenuText[5] = "Move off cloud";
				MenuText[6] = "Move to cloud";
				MenuText[7] = "Play";
				MenuText[8] = "Delete";
				// Leading spaces, as in the Russian branch, because a number comes right before
				// these suffixes.
				MenuText[9] = " HP";
				MenuText[10] = " MP";
				MenuText[11] = "Softcore";
				MenuText[12] = "Mediumcore";
				MenuText[13] = "Hardcore";
				MenuText[14] = "Achievements";
				MenuText[15] = "Settings Menu";
				MenuText[16] = "Your Journey Begins...";
				MenuText[17] = "(The standard Terraria Experience)";
				MenuText[18] = "Fortune & Glory, Kid.";
				MenuText[19] = "(Far Greater Difficulty & Loot)";
				MenuText[20] = "Normal";
				MenuText[21] = "Expert";
				MenuText[22] = "Created: ";
				MenuText[23] = "Select World";
				MenuText[24] = "Expert";
				
				AchievLabels[0] = "None";
				AchievLabels[1] = "Slayer";
				AchievLabels[2] = "Collector";
				AchievLabels[3] = "Explorer";
				AchievLabels[4] = "Challenger";
				
				// Kept identical in layout to the Russian slot 0: an empty name and a completion
				// banner with a trailing space.
				AchievNames[0] = "";
				AchievDescs[0] = "Achievement complete! ";
					
				AchievNames[1] = "Timber!!";
				AchievDescs[1] = "Chop down your first tree.";
					
				AchievNames[2] = "No Hobo";
				AchievDescs[2] = "Build a house suitable enough for your first town NPC, such as the guide, to move into.";
					
				AchievNames[3] = "Stop! Hammer Time!";
				AchievDescs[3] = "Obtain your first hammer via crafting or otherwise.";
					
				AchievNames[4] = "Ooo! Shiny!";
				AchievDescs[4] = "Mine your first nugget of ore with a pickaxe.";
					
				AchievNames[5] = "Heart Breaker";
				AchievDescs[5] = "Discover and smash your first heart crystal underground.";
					
				AchievNames[6] = "Heavy Metal";
				AchievDescs[6] = "Obtain an anvil made from iron or lead.";
					
				AchievNames[7] = "I Am Loot!";
				AchievDescs[7] = "Discover a golden chest underground and take a peek at its contents.";
					
				AchievNames[8] = "Star Power";
				AchievDescs[8] = "Craft a mana crystal out of fallen stars, and consume it.";
					
				AchievNames[9] = "Hold on Tight!";
				AchievDescs[9] = "Equip your first grappling hook.";
					
				AchievNames[10] = "Eye on You";
				AchievDescs[10] = "Defeat the Eye of Cthulhu, an ocular menace who only appears at night.";
					
				AchievNames[11] = "Smashing, Poppet!";
				AchievDescs[11] = "Using explosives or your trusty hammer, smash a Shadow Orb or Crimson Heart in the evil parts of your world.";
					
				AchievNames[12] = "Worm Fodder";
				AchievDescs[12] = "Defeat the Eater of Worlds, a massive worm whom dwells in the corruption.";
					
				AchievNames[13] = "Mastermind";
				AchievDescs[13] = "Defeat the Brain of Cthuhlu, an enourmous demon brain which haunts the creeping crimson.";
					
				AchievNames[14] = "Where's My Honey?";
				AchievDescs[14] = "Discover a large bee's hive deep in the jungle.";
					
				AchievNames[15] = "Sting Operation";
				AchievDescs[15] = "Defeat the Queen Bee, the matriarch of the jungle hives.";
					
				AchievNames[16] = "Boned";
				AchievDescs[16] = "Defeat Skeletron, the cursed guardian of the dungeon.";
					
				AchievNames[17] = "Dungeon Heist";
				AchievDescs[17] = "Steal a key from dungeon's undead denizens, and unlock one of their precious golden chests.";
					
				AchievNames[18] = "It's Getting Hot in Here";
				AchievDescs[18] = "Spelunk deep enough to reach the molten underworld.";
					
				AchievNames[19] = "Miner for Fire";
				AchievDescs[19] = "Craft a molten pickaxe using the hottest of materials.";
					
				AchievNames[20] = "Still Hungry";
				AchievDescs[20] = "Defeat the Wall of Flesh, the master and core of the world who arises after a great, burning sacrifice.";
					
				AchievNames[21] = "It's Hard!";
				AchievDescs[21] = "Unleash the ancient spirits of light and darkness across your world, enabling much stronger foes and showering the world with dazzling treasures (and rainbows!).";
					
				AchievNames[22] = "Begone, Evil!";
				AchievDescs[22] = "Smash a demon or crimson altar with a powerful, holy hammer.";
					
				AchievNames[23] = "Extra Shiny!";
				AchievDescs[23] = "Mine a powerful ore that has been newly blessed upon your world.";
					
				AchievNames[24] = "Head in the Clouds";
				AchievDescs[24] = "Equip a pair of wings.";
					
				AchievNames[25] = "Like a Boss";
				AchievDescs[25] = "Obtain a boss-summoning item.";
					
				AchievNames[26] = "Buckets of Bolts";
				AchievDescs[26] = "Defeat the three nocturnal mechanical menaces: the Twins, the Destroyer, and Skeletron Prime.";
					
				AchievNames[27] = "Drax Attax";
				AchievDescs[27] = "Craft a drax or pickaxe axe using hallowed bars, and the souls of the three mechanical bosses.";
					
				AchievNames[28] = "Photosynthesis";
				AchievDescs[28] = "Mine chlorophyte, an organic ore found deep among the thickest of flora.";
					
				AchievNames[29] = "Get a Life";
				AchievDescs[29] = "Consume a life fruit, which grows in the thick of subterranean jungle grass.";
					
				AchievNames[30] = "The Great Southern Plantkill";
				AchievDescs[30] = "Defeat Plantera, the overgrown monstrosity of the jungle's depths.";
					
				AchievNames[31] = "Temple Raider";
				AchievDescs[31] = "Breach the impenetrable walls of the jungle temple.";
					
				AchievNames[32] = "Lihzahrdian Idol";
				AchievDescs[32] = "Defeat Golem, the stone-faced ritualistic idol of the lihzahrd tribe.";
					
				AchievNames[33] = "Robbing the Grave";
				AchievDescs[33] = "Obtain a rare treasure from a difficult monster in the dungeon.";
					
				AchievNames[34] = "Big Booty";
				AchievDescs[34] = "Unlock one of the dungeon's large, mysterious chests with a special key.";
					
				AchievNames[35] = "Fish Out of Water";
				AchievDescs[35] = "Defeat Duke Fishron, mutant terror of the sea.";
					
				AchievNames[36] = "Obsessive Devotion";
				AchievDescs[36] = "Defeat the Ancient Cultist, fanatical leader of the dungeon coven.";
					
				AchievNames[37] = "Star Destroyer";
				AchievDescs[37] = "Defeat the four celestial towers of the moon.";
					
				AchievNames[38] = "Champion of Terraria";
				AchievDescs[38] = "Defeat the Moon Lord.";
					
				AchievNames[39] = "Bloodbath";
				AchievDescs[39] = "Survive a blood moon, a nocturnal event where the rivers run red and monsters swarm aplenty.";
					
				AchievNames[40] = "Slippery Shinobi";
				AchievDescs[40] = "Defeat King Slime, the lord of all things slimy.";
					
				AchievNames[41] = "Goblin Punter";
				AchievDescs[41] = "Triumph over a goblin invasion, a ragtag regiment of crude, barbaric, pointy-eared warriors and their shadowflame sorcerers.";
					
				AchievNames[42] = "Walk the Plank";
				AchievDescs[42] = "Triumph over a pirate invasion, a group of pillagers from the sea out for your booty... and your life!";
					
				AchievNames[43] = "Kill the Sun";
				AchievDescs[43] = "Survive a solar eclipse, a day darker than night filled with creatures of horror.";
					
				AchievNames[44] = "Do You Want to Slay a Snowman?";
				AchievDescs[44] = "Triumph over the frost legion, a festive family of maniacal snowman mobsters.";
					
				AchievNames[45] = "Tin-Foil Hatter";
				AchievDescs[45] = "Triumph over a martian invasion, when beings from out of this world come to scramble your brains and probe you in uncomfortable places.";
					
				AchievNames[46] = "Baleful Harvest";
				AchievDescs[46] = "Reach the 15th wave of a pumpkin moon, where evil lurks among the autumn harvest.";
					
				AchievNames[47] = "Ice Scream";
				AchievDescs[47] = "Reach the 15th wave of a frost moon, where the festive season quickly degrades into madness.";
					
				AchievNames[48] = "Sticky Situation";
				AchievDescs[48] = "Survive the slime rain, where gelatinous organisms fall from the sky in droves.";
					
				AchievNames[49] = "Real Estate Agent";
				AchievDescs[49] = "Have all possible town NPCs living in your world.";
					
				AchievNames[50] = "Not the Bees!";
				AchievDescs[50] = "Fire a Bee Gun while wearing a full set of Bee Armor.";
					
				AchievNames[51] = "Jeepers Creepers";
				AchievDescs[51] = "Stumble into a spider cavern in the underground.";
					
				AchievNames[52] = "Funkytown";
				AchievDescs[52] = "Build or encounter a glowing mushroom field above the surface.";
					
				AchievNames[53] = "Into Orbit";
				AchievDescs[53] = "You can only go down from here!";
					
				AchievNames[54] = "Rock Bottom";
				AchievDescs[54] = "The only way is up!";
					
				AchievNames[55] = "Mecha Mayhem";
				AchievDescs[55] = "Do battle against the Twins, the Destroyer, and Skeletron Prime simultaneously and emerge victorious.";
					
				AchievNames[56] = "Gelatin World Tour";
				AchievDescs[56] = "Defeat every type of slime there is!";
					
				AchievNames[57] = "Fashion Statement";
				AchievDescs[57] = "Equip armor or vanity clothing in all three social slots.";
					
				AchievNames[58] = "Vehicular Manslaughter";
				AchievDescs[58] = "Defeat an enemy by running it over with a minecart.";
					
				AchievNames[59] = "Bulldozer";
				AchievDescs[59] = "Destroy a total of 10,000 tiles.";
					
				AchievNames[60] = "There are Some Who Call Him...";
				AchievDescs[60] = "Kill Tim.";
					
				AchievNames[61] = "Deceiver of Fools";
				AchievDescs[61] = "Kill a nymph.";
					
				AchievNames[62] = "Sword of the Hero";
				AchievDescs[62] = "Obtain a Terra Blade, forged from the finest blades of light and darkness.";
					
				AchievNames[63] = "Lucky Break";
				AchievDescs[63] = "Survive a long fall with just a sliver of health remaining.";
					
				AchievNames[64] = "Throwing Lines";
				AchievDescs[64] = "Throw a yoyo.";
					
				AchievNames[65] = "Dye Hard";
				AchievDescs[65] = "Equip a dye in every possible dye slot.";
					
				AchievNames[66] = "Sick Throw";
				AchievDescs[66] = "Obtain the Terrarian.";
					
				AchievNames[67] = "The Frequent Flyer";
				AchievDescs[67] = "Spend over 1 gold being treated by the nurse.";
					
				AchievNames[68] = "The Cavalry";
				AchievDescs[68] = "Equip a mount.";
					
				AchievNames[69] = "Completely Awesome";
				AchievDescs[69] = "Obtain a minishark.";
					
				AchievNames[70] = "Til Death...";
				AchievDescs[70] = "Kill the groom.";
					
				AchievNames[71] = "Archaeologist";
				AchievDescs[71] = "Kill Doctor Bones.";
					
				AchievNames[72] = "Pretty in Pink";
				AchievDescs[72] = "Kill pinky.";
					
				AchievNames[73] = "Rainbows and Unicorns";
				AchievDescs[73] = "Fire a rainbow gun while riding on a unicorn.";
					
				AchievNames[74] = "You and What Army?";
				AchievDescs[74] = "Command nine summoned minions simultaneously.";
					
				AchievNames[75] = "Prismancer";
				AchievDescs[75] = "Obtain a rainbow rod.";
					
				AchievNames[76] = "It Can Talk?!";
				AchievDescs[76] = "Build a house in a mushroom biome and have Truffle move in.";

				AchievNames[77] = "Watch Your Step!";
				AchievDescs[77] = "Become a victim to a nasty underground trap.";
					
				AchievNames[78] = "Marathon Medalist";
				AchievDescs[78] = "Travel a total of 26.2 miles on foot.";
					
				AchievNames[79] = "Glorious Golden Pole";
				AchievDescs[79] = "Obtain a golden fishing rod.";
					
				AchievNames[80] = "Servant-in-Training";
				AchievDescs[80] = "Complete your 1st quest for the angler.";
					
				AchievNames[81] = "Good Little Slave";
				AchievDescs[81] = "Complete your 10th quest for the angler.";
					
				AchievNames[82] = "Trout Monkey";
				AchievDescs[82] = "Complete your 25th quest for the angler.";
					
				AchievNames[83] = "Fast and Fishious";
				AchievDescs[83] = "Complete your 50th quest for the angler.";
					
				AchievNames[84] = "Supreme Helper Minion!";
				AchievDescs[84] = "Complete a grand total of 200 quests for the angler.";
					
				AchievNames[85] = "Topped Off";
				AchievDescs[85] = "Attain maximum health and mana possible without accessories or buffs.";
					
				AchievNames[86] = "Slayer of Worlds";
				AchievDescs[86] = "Defeat every boss in Terraria.";
					
				AchievNames[87] = "You Can Do It!";
				AchievDescs[87] = "Survive your character's first full night.";
					
				AchievNames[88] = "Matching Attire";
				AchievDescs[88] = "Equip armor in all three armor slots: head, chest, and feet.";
				
				// Same 72 indexes as the Russian ServerText; index 17 reads differently in the two
				// languages but sits in the same place.
				ServerText[0] = "Terraria Server ";
				ServerText[1] = "n\t\tNew World";
				ServerText[2] = "d <number>\tDelete World";
				ServerText[3] = "Choose World: ";
				ServerText[4] = "Really delete ";
				ServerText[5] = "Max players (press enter for 8): ";
				ServerText[6] = "Server port (press enter for 7777): ";
				ServerText[7] = "Automatically forward port? (y/n): ";
				ServerText[8] = "Server password (press enter for none): ";
				ServerText[9] = "1\tSmall";
				ServerText[10] = "2\tMedium";
				ServerText[11] = "3\tLarge";
				ServerText[12] = "Choose size: ";
				ServerText[13] = "1\tNormal";
				ServerText[14] = "2\tExpert";
				ServerText[15] = "Choose difficulty: ";
				ServerText[16] = "Enter world name: ";
				ServerText[17] = "Listening on port ";
				ServerText[18] = "Type 'help' for a list of commands.";
				ServerText[19] = "Available commands:";
				ServerText[20] = " Displays a list of commands.";
				ServerText[21] = " Shows the list of players";
				ServerText[22] = " Clear the console window.";
				ServerText[23] = " Shutdown the server and save.";
				ServerText[24] = " Shutdown the server without saving.";
				ServerText[25] = " Save the game world.";
				ServerText[26] = "kick <player> \t Kicks a player from the server.";
				ServerText[27] = "ban <player> \t Bans a player from the server.";
				ServerText[28] = "password\t Show password.";
				ServerText[29] = "password <pass>\t Change password.";
				ServerText[30] = " Print version number.";
				ServerText[31] = " Display game time.";
				ServerText[32] = " Print the listening port.";
				ServerText[33] = "maxplayers\tPrint the max number of players.";
				ServerText[34] = "say <words>\t Send a message.";
				ServerText[35] = " Print MOTD.";
				ServerText[36] = "motd <words>\t Change MOTD.";
				ServerText[37] = " Change time to dawn.";
				ServerText[38] = " Change time to noon.";
				ServerText[39] = " Change time to dusk.";
				ServerText[40] = " Change time to midnight.";
				ServerText[41] = " Settle all water.";
				ServerText[42] = "Water is already settling";
				ServerText[43] = "Time: ";
				ServerText[44] = "Player limit: ";
				ServerText[45] = "Port: ";
				ServerText[46] = "No players connected.";
				ServerText[47] = "1 player connected.";
				ServerText[48] = " players connected.";
				ServerText[49] = "Welcome to ";
				ServerText[50] = "MOTD: ";
				ServerText[51] = "No password set.";
				ServerText[52] = "Password: ";
				ServerText[53] = "Password disabled.";
				ServerText[54] = "Password: ";
				ServerText[55] = "Usage: say <words>";
				ServerText[56] = "<Server> ";
				ServerText[57] = "Usage: kick <player>";
				ServerText[58] = "Kicked from server.";
				ServerText[59] = "Usage: ban <player>";
				ServerText[60] = "Banned from server.";
				ServerText[61] = "Invalid command.";
				ServerText[62] = " is connecting...";
				ServerText[63] = "Connecting to ";
				ServerText[64] = "Found server";
				ServerText[65] = "Sending player data...";
				ServerText[66] = "Requesting world information";
				ServerText[67] = "Requesting tile data";
				ServerText[68] = ": Complete!";
				ServerText[69] = "Lost connection";
				ServerText[70] = "Starting server...";
				ServerText[71] = "Server started";
				
				// Same 81 indexes as the Russian OtherText; the unit suffixes at 24, 25 and 37
				// name a different unit here than in Russian, in line with ToMeters.
				OtherText[0] = "Forcing water to settle.";
				OtherText[1] = "Water has been settled.";
				OtherText[2] = "Hair Style";
				OtherText[3] = "Change";
				OtherText[4] = "Cancel";
				OtherText[5] = "Spawn point removed!";
				OtherText[6] = "Spawn point set!";
				OtherText[7] = "Crafting window";
				OtherText[8] = " s";
				OtherText[9] = " m";
				OtherText[10] = " h";
				OtherText[11] = "Quick stack to nearby chests";
				OtherText[12] = "Your bed is obstructed.";
				OtherText[13] = "Time: ";
				OtherText[14] = "Buy";
				OtherText[15] = "Teleport to ";
				OtherText[16] = "Andrew";
				OtherText[17] = "Dropped ";
				OtherText[18] = "% fishing power";
				OtherText[19] = "Requires bait to catch fish";
				OtherText[20] = "% bait power";
				OtherText[21] = " died ";
				OtherText[22] = " died ";
				OtherText[23] = " ago";
				OtherText[24] = " mph W)";
				OtherText[25] = " mph E)";
				OtherText[26] = "Detected nearby: ";
				OtherText[27] = "No treasure nearby";
				OtherText[28] = " Fishing Power";
				OtherText[29] = " Warning!";
				OtherText[30] = "No rare creatures nearby";
				OtherText[31] = " enemies nearby!";
				OtherText[32] = "1 enemy nearby!";
				OtherText[33] = "No enemies nearby";
				OtherText[34] = "Kill count unavailable";
				OtherText[35] = " damage per second";
				OtherText[36] = "N/A";
				OtherText[37] = " mph";
				OtherText[38] = "Center";
				OtherText[39] = "' West";
				OtherText[40] = "' East";
				OtherText[41] = "Level";
				OtherText[42] = "Space";
				OtherText[43] = "Surface";
				OtherText[44] = "Underground";
				OtherText[45] = "Caverns";
				OtherText[46] = "Underworld";
				OtherText[47] = "Clear";
				OtherText[48] = "Partly Cloudy";
				OtherText[49] = "Cloudy";
				OtherText[50] = "Mostly Cloudy";
				OtherText[51] = "Overcast";
				OtherText[52] = "Light Rain";
				OtherText[53] = "Rain";
				OtherText[54] = "Heavy Rain";
				OtherText[55] = "Full Moon";
				OtherText[56] = "Waning Gibbous";
				OtherText[57] = "Third Quarter";
				OtherText[58] = "Waning Crescent";
				OtherText[59] = "New Moon";
				OtherText[60] = "Waxing Crescent";
				OtherText[61] = "First Quarter";
				OtherText[62] = "Waxing Gibbous";
				OtherText[63] = "First Wave: ";
				OtherText[64] = " and ";
				OtherText[65] = "Wave ";
				OtherText[66] = "Cleared ";
				OtherText[67] = ", and ";
				// Indexes 68 to 70 hold different kinds of pieces in each language, not
				// word-for-word translations, so a change to one branch has to keep the other
				// readable at the same index.
				OtherText[68] = " has been defeated!";
				OtherText[69] = "The ";
				OtherText[70] = "th ";
				OtherText[71] = " has defeated the ";
				OtherText[72] = " has defeated the ";
				OtherText[73] = "has been defeated!";
				OtherText[74] = "has awoken!";
				OtherText[75] = "Not Enough Water!";
				OtherText[76] = "Any";
				// Empty in English while the Russian entry is a short linking word, so text built
				// with this index simply has nothing there in English.
				OtherText[77] = "";
				OtherText[78] = "Accessory";
				OtherText[79] = "Expert";
				OtherText[80] = "Joining";
			}
		}

		/// <summary>
		/// Converts a speed with a constant factor and rounds it to a whole number.
		/// </summary>
		public static int ToMeters(double mels)
		{
			// 0.44704 is the exact number of metres per second in one mile per hour. Example: 10
			// gives 4.4704, which rounds to 4; 20 gives 8.9408, which rounds to 9. Math.Round by
			// default sends exact halves to the even integer.
			return (int)Math.Round((double)mels * 0.44704);
		}

		/// <summary>
		/// Returns a two-element array: a display name and a one-letter tag that is "M" or "W" for
		/// the listed Russian names and "-" otherwise.
		/// </summary>
		public static string[] NpcString(string type)
		{
			if (RuLang)
			{
				// Matching is exact and case-sensitive on the English name; any other spelling
				// falls to the default case.
				switch (type)
				{
					case "Guide": return (new [] {"Гид", "M"});
					case "Arms Dealer": return (new [] {"Оружейник", "M"});
					case "Dryad": return (new [] {"Дриада", "W"});
					case "Nurse": return (new [] {"Медсестра", "W"});
					case "Merchant": return (new [] {"Торговец", "M"});
					case "Demolitionist": return (new [] {"Подрывник", "M"});
					case "Clothier": return (new [] {"Портной", "M"});
					case "Goblin Tinkerer": return (new [] {"Гоблин-инженер", "M"});
					case "Wizard": return (new [] {"Волшебник", "M"});
					case "Mechanic": return (new [] {"Механик", "W"});
					case "Truffle": return (new [] {"Трюфель", "M"});
					case "Steampunker": return (new [] {"Стимпанкер", "W"});
					case "Dye Trader": return (new [] {"Красильщик", "M"});
					case "Party Girl": return (new [] {"Тусовщица", "W"});
					case "Cyborg": return (new [] {"Киборг", "M"});
					case "Painter": return (new [] {"Маляр", "M"});
					case "Witch Doctor": return (new [] {"Шаман", "M"});
					case "Pirate": return (new [] {"Пират", "M"});
					case "Travelling Merchant": return (new [] {"Странствующий торговец", "M"});
					case "Stylist": return (new [] {"Стилист", "W"});
					case "Angler": return (new [] {"Рыбак", "M"});
					case "Tax Collector": return (new [] {"Налогосборщик", "M"});
					case "Skeleton Merchant": return (new [] {"Скелет-торговец", "M"});
					// Unknown names come back unchanged with the "-" tag, so callers always get
					// two elements and never null.
					default: return (new [] {type, "-"});
				}
			}
			// In English mode every name, known or not, is returned as it is with the "-" tag.
			return (new [] {type, "-"});
		}

		/// <summary>
		/// Picks the suffix for a time unit (type 0 seconds, 1 minutes, 2 hours, 3 days) so that it
		/// agrees with count. The string starts with a space because it is appended after the
		/// number.
		/// </summary>
		public static string DiedTimeString(int count, int type)
		{
			int q = 0;

			if (RuLang)
			{
				// Sorts count into three Russian noun forms: q=1 when the count ends in 1 (but is
				// not 11), q=24 when it ends in 2, 3 or 4, and q=59 otherwise. Examples: 1 and 21
				// give 1, 22 gives 24, 5 and 11 give 59. For 0, C#'s % keeps the sign, so (0-1)%10
				// is -1 and the result is 59.
				if ((count != 11) && ((count - 1) % 10 == 0))
					q = 1;
				else if (((count - 2) % 10 == 0) || ((count - 3) % 10 == 0 || ((count - 4) % 10 == 0)))
					q = 24;
				else q = 59;

				// Forces the plural form for 12 to 19; without it 12 to 14 would get 24 from the
				// check above, e.g. 12 gives (12-2)%10 == 0. Numbers such as 111 or 112 are not
				// caught by this range.
				if ((count >= 12) && (count < 20))
					q = 59;

				// A type outside 0 to 3 matches no case and ends up at the final return of an
				// empty string.
				switch (type)
				{
					case 0:
						switch (q)
						{
							case 1: return " секунду";
							case 24: return " секунды";
							case 59: return " секунд";
						}
						break;
					case 1:
						switch (q)
						{
							case 1: return " минуту";
							case 24: return " минуты";
							case 59: return " минут";
						}
						break;
					case 2:
						switch (q)
						{
							case 1: return " час";
							case 24: return " часа";
							case 59: return " часов";
						}
						break;
					case 3:
						switch (q)
						{
							case 1: return " день";
							case 24: return " дня";
							case 59: return " дней";
						}
						break;
				}
			}
			else
			{
				// English ignores count: type 0 is always plural and types 1 to 3 always singular.
				switch (type)
				{
					case 0: return " seconds";
					case 1: return " minute";
					case 2: return " hour";
					case 3: return " day";
				}
			}
			// Reached for any type outside 0 to 3 in either language.
			return "";
		}

		/// <summary>
		/// Same count-to-form rule as DiedTimeString, applied to coin names: type 0 copper, 1
		/// silver, 2 gold, 3 platinum. Unlike DiedTimeString, the result has no leading space.
		/// </summary>
		public static string CoinString(int count, int type)
		{
			int q = 0;

			if (RuLang)
			{
				// Identical branching to DiedTimeString's, so a change to the plural rule needs to
				// be made in both methods.
				if ((count != 11) && ((count - 1) % 10 == 0))
					q = 1;
				else if (((count - 2) % 10 == 0) || ((count - 3) % 10 == 0 || ((count - 4) % 10 == 0)))
					q = 24;
				else q = 59;

				if ((count >= 12) && (count < 20))
					q = 59;

				switch (type)
				{
					case 0:
						switch (q)
						{
							case 1: return "медная монета";
							case 24: return "медныe монеты";
							case 59: return "медных монет";
						}
						break;
					case 1:
						switch (q)
						{
							case 1: return "серебряная монета";
							case 24: return "серебряные монеты";
							case 59: return "серебряных монет";
						}
						break;
					case 2:
						switch (q)
						{
							case 1: return "золотая монета";
							case 24: return "золотые монеты";
							case 59: return "золотых монет";
						}
						break;
					case 3:
						switch (q)
						{
							case 1: return "платиновая монета";
							case 24: return "платиновые монеты";
							case 59: return "платиновых монет";
						}
						break;
				}
			}
			else
			{
				// English coin names come from the external Lang.inter table, with indexes running
				// downward (18, 17, 16, 15) as type goes up; count has no effect.
				switch (type)
				{
					case 0: return Lang.inter[18];
					case 1: return Lang.inter[17];
					case 2: return Lang.inter[16];
					case 3: return Lang.inter[15];
				}
			}
			// Returned for any type outside 0 to 3.
			return "";
		}

		/// <summary>
		/// Writes the marker file, then sets RuLang. It does not refresh the arrays; SetText has to
		/// be called to switch them, while the helper methods switch at once.
		/// </summary>
		public static void SetRusLang()
		{
			try
			{
				System.IO.File.WriteAllText(path, "ru");
				// Set only after the write succeeds, so a failed write leaves both the flag and
				// the file as they were.
				RuLang = true;
			}
			catch (Exception)
			{}
		}

		/// <summary>
		/// Deletes the marker file and then clears RuLang; File.Delete raises no error for a file
		/// that is already gone, so the flag is cleared in that case too.
		/// </summary>
		public static void DelRusLang()
		{
			try
			{
				System.IO.File.Delete(path);
				RuLang = false;
			}
			catch (Exception)
			{}
		}

		/// <summary>
		/// Creates the update marker file so that Initialize runs CheckVersion on the next start;
		/// it does not start a check now.
		/// </summary>
		public static void SetUpdate()
		{
			try
			{
				System.IO.File.WriteAllText(pathU, "up");
				ToogleUpdate = true;
			}
			catch (Exception)
			{}
		}

		/// <summary>
		/// Also called by CheckVersion after a failure. The flag is cleared only when the delete
		/// does not throw.
		/// </summary>
		public static void DelUpdate()
		{
			try
			{
				System.IO.File.Delete(pathU);
				ToogleUpdate = false;
			}
			catch (Exception)
			{}
		}

		/// <summary>
		/// Treats each character of str as one raw byte through code page 28591 (Latin-1), then
		/// reads those bytes as Windows-1251 text. This recovers Cyrillic text that was stored one
		/// byte per character; null and empty input both give an empty string.
		/// </summary>
		public static string Decode(string str)
		{
			if (string.IsNullOrEmpty(str)) return "";

			// Latin-1 maps characters 0 to 255 one to one onto bytes; characters above 255 cannot
			// be mapped and are replaced by the encoder's default fallback, not passed through.
			byte[] bytes = System.Text.Encoding.GetEncoding(28591).GetBytes(str);
			return System.Text.Encoding.GetEncoding(1251).GetString(bytes);
		}

		/// <summary>
		/// The reverse of Decode: Cyrillic text becomes Windows-1251 bytes, and each byte is
		/// carried as one Latin-1 character. For text that Windows-1251 can represent,
		/// Decode(Encode(s)) returns s unchanged.
		/// </summary>
		public static string Encode(string str)
		{
			if (string.IsNullOrEmpty(str)) return "";

			// Characters Windows-1251 cannot represent are replaced by the encoder's default
			// fallback, so that part of the text does not survive the round trip.
			byte[] bytes = System.Text.Encoding.GetEncoding(1251).GetBytes(str);
			return System.Text.Encoding.GetEncoding(28591).GetString(bytes);
		}

		/// <summary>
		/// Lowercases only the first character of a word for use inside a sentence, with one word
		/// given a different inflected form.
		/// </summary>
		public static string FirstCharToLow(string str)
		{
			// This one word is returned in a different grammatical form rather than just
			// lowercased; any other input gets only its first letter changed.
			if (str=="Голова") return "голову";
			// Expects a non-empty string: str[0] throws on an empty string, and null fails at the
			// same point. Example: "Меч" becomes "меч".
			return char.ToLower(str[0]) + str.Substring(1, str.Length - 1);
		}

		/// <summary>
		/// Builds the wave heading text for an event. In Russian the ordinal is spelled out for
		/// waves 1 to 19, and -1 means the final battle.
		/// </summary>
		public static string WaveItToString(int num)
		{
			if (RuLang)
			{
				string wave = "";
				// Any other number, such as 20 or 0, matches no case in Russian and falls through
				// to an empty string.
				switch (num)
				{
					case 1: return wave = "Первая волна: ";
					case 2: return wave = "Вторая волна: ";
					case 3: return wave = "Третья волна: ";
					case 4: return wave = "Четвертая волна: ";
					case 5: return wave = "Пятая волна: ";
					case 6: return wave = "Шестая волна: ";
					case 7: return wave = "Седьмая волна: ";
					case 8: return wave = "Восьмая волна: ";
					case 9: return wave = "Девятая волна: ";
					case 10: return wave = "Десятая волна: ";
					case 11: return wave = "Одиннадцатая волна: ";
					case 12: return wave = "Двенадцатая волна: ";
					case 13: return wave = "Тринадцатая волна: ";
					case 14: return wave = "Четырнадцатая волна: ";
					case 15: return wave = "Пятнадцатая волна: ";
					case 16: return wave = "Шестнадцатая волна: ";
					case 17: return wave = "Семнадцатая волна: ";
					case 18: return wave = "Восемнадцатая волна: ";
					case 19: return wave = "Девятнадцатая волна: ";
					case -1: return wave = "Последняя битва: ";
				}
			}
			else
			{
				// English handles any number: -1 gives the final-wave text, and every other value
				// is put straight into the string, e.g. 20 gives "Wave 20: ".
				if (num == -1)
					return "Final Wave: ";
				return "Wave " + num + ": ";
			}
			// Reached only from the Russian branch, for numbers outside 1 to 19 and -1.
			return "";
		}
	}
}
