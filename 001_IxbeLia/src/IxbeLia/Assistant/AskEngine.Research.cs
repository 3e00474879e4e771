/*
 * Answers a player's question in one of three ways. It tries a browsing model that searches by
 * itself, or runs a plan, search, read and evaluate loop, or answers with no research. Attached
 * pictures are described first when needed. Run drives the flow: Plan picks queries and wiki
 * titles, then Research repeats SearchAll, Choose and ReadPage each round and asks Evaluate
 * whether to go on, while ReadWiki runs on its own task beside it. The shared notes list is filled
 * by Research, read by Choose and Evaluate, and numbered by AnswerUser, and those numbers are
 * matched against the answer's citations to build the source list. Prompt constants carry a \v
 * placeholder that is replaced just before each request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using IxbeLia.Languages;

namespace IxbeLia.Assistant
{
	// Answers a question: plans, searches the web and the wiki, reads pages, checks the
	// notes and writes the answer.
	internal static partial class AskEngine
	{
		/// <summary>
		/// Passed to WebReader.Passages as the budget for the page text shown to the page-reading
		/// model.
		/// </summary>
		const int PageBudget = 6500;
		const string SmallModel = "openai/gpt-oss-20b";
		const string BigModel = "openai/gpt-oss-120b";
		/// <summary>
		/// Strips the whole words "terraria" and "wiki" from a query to turn it into a wiki title;
		/// the \b anchors leave longer words containing them alone.
		/// </summary>
		static readonly Regex TerrariaWord = new Regex(@"\b(?:terraria|wiki)\b", RegexOptions.IgnoreCase | RegexOptions.Compiled);

		public static AskResult Run(string question, AskOptions options, Action<string> progress)
		{
			var result = new AskResult();
			// The custom hh format drops the sign of a negative offset, so the sign is prepended
			// by hand: an offset of two hours gives "(UTC+02:00)".
			TimeSpan offset = TimeZoneInfo.Local.GetUtcOffset(DateTime.Now);
			string today = DateTime.Now.ToString("dddd d MMMM yyyy, HH:mm", System.Globalization.CultureInfo.InvariantCulture)
				+ " (UTC" + (offset < TimeSpan.Zero ? "-" : "+") + offset.ToString(@"hh\:mm") + ")";

			// A vision model describes the attached pictures before the question is
			// planned or researched, so those can use what the image shows.
			if (options.Images.Count > 0 && (!AskVision.CanSee(options.AnswerModel) || options.SearchMode != "never"))
			{
				// The pictures are described when the answer model can't see them, or when
				// research will run and needs to know what they show. With a seeing model and
				// SearchMode "never", they go straight into the final request instead.
				progress?.Invoke(L10n.F("Looking at {0}", AskVision.Tags(options.Images.Count)));
				// A failed description is fatal only when the answer model can't see the pictures
				// itself; otherwise it is ignored and the pictures still reach the answer request.
				try { options.ImageNotes = AskVision.Describe(options.Images, question); }
				catch (AssistantException ex) { if (!AskVision.CanSee(options.AnswerModel)) throw new AssistantException("couldn't look at the pictures: " + ex.Message); }
				if (!string.IsNullOrWhiteSpace(options.ImageNotes))
					question += "\n\nThe user attached pictures. What they show (a vision model looked at them):\n" + options.ImageNotes;
			}

			// Groq's browsing models search and read the web on their own in one request.
			// When none of them answers, fall back to the plan/search/read code below.
			if (options.Engine == "groq" && options.SearchMode != "never")
			{
				// A null result means no browsing model answered, so the manual research below
				// runs instead.
				var browsed = BrowserAnswer(question, options, today, progress);
				if (browsed != null) return browsed;
			}

			var notes = new List<AskNote>();
			// Defaults used when planning is skipped or fails: search unless "never", the raw
			// question as the only query, and no wiki titles.
			bool search = options.SearchMode != "never";
			List<string> queries = new List<string> { question };
			List<string> wiki = new List<string>();

			// 1. Plan: does it need the web, which queries, which wiki pages.
			JObject plan = options.SearchMode == "never" ? null : Plan(question, options, today);
			if (plan != null)
			{
				// Only "auto" lets the planner turn searching off; "always" keeps it on. A missing
				// "search" key reads as null, not false, so searching stays on.
				if (options.SearchMode == "auto" && (bool?)plan["search"] == false)
					search = false;
				var q = Strings(plan["queries"], 2);
				// An empty query list from the planner keeps the question itself as the query.
				if (q.Count > 0) queries = q;
				wiki = Strings(plan["wiki"], 3);
			}

			if (search)
			{
				result.Searched = true;

				// Terraria: read the wiki's best-matching pages in parallel with the
				// web searches, so names the model didn't think of still get read.
				if (wiki.Count == 0 && (question + " " + string.Join(" ", queries)).IndexOf("terraria", StringComparison.OrdinalIgnoreCase) >= 0)
					wiki = queries.Select(q => TerrariaWord.Replace(q, " ").Trim()).Where(q => q.Length > 1).Take(1).ToList();
				// Research gets an empty wiki list below, so these titles are read only by this
				// task and not searched again in the first round.
				Task<List<AskNote>> wikiRead = wiki.Count > 0 ? Task.Run(() => ReadWiki(question, wiki, today, options)) : null;

				Research(question, options, today, queries, new List<string>(), notes, result, progress);

				if (wikiRead != null)
				{
					// Result blocks until the wiki task ends; ReadWiki catches its own exceptions.
					// Wiki notes whose URL a web note already has are dropped, and the rest go
					// first so they get the lowest citation numbers.
					var fromWiki = wikiRead.Result.Where(n => !notes.Any(m => SameUrl(m.Url, n.Url))).ToList();
					notes.InsertRange(0, fromWiki);
					result.PagesRead += fromWiki.Count;
				}
			}

			// 2. Write the answer from the notes (numbered so the answer can cite them).
			var sources = notes.ToList();
			// Whether research ran decides between the strict notes-only instructions and the
			// no-research ones.
			string system = AnswerSystem(options, today, result.Searched || sources.Count > 0);
			string user = AnswerUser(question, options, sources, result);
			// The pictures are attached to the final request only when the answer model can see
			// them.
			string raw = options.Images.Count > 0 && AskVision.CanSee(options.AnswerModel)
				? GroqClient.CompleteMessages(options.AnswerModel, new JArray
				{
					new JObject { ["role"] = "system", ["content"] = system },
					new JObject { ["role"] = "user", ["content"] = AskVision.WithImages(user, options.Images) }
				}, 2500, 0.25f, null)
				: GroqClient.Complete(options.AnswerModel, system, user, 2500, 0.25f, false);
			string answer = AnswerFormat.Clean(raw);
			// Allows 40% over the requested length: MaxChars 500 gives a limit of 700.
			result.Answer = AnswerFormat.Limit(answer, (int)(options.MaxChars * 1.4));

			for (int i = 0; i < sources.Count; i++)
			{
				int n = i + 1;
				// Matches parenthesised number lists such as "(3)" or "(1, 3, 12)". The numbers
				// are bounded by commas and brackets, so n = 1 doesn't match "(11)".
				if (Regex.IsMatch(result.Answer, @"\((?:\d{1,2}, )*" + n + @"(?:, \d{1,2})*\)"))
					result.Sources.Add(new AskSource { Number = n, Title = sources[i].Title, Url = sources[i].Url, Domain = sources[i].Domain });
			}
			// When no citation is found in the answer, every note is listed under its number.
			if (result.Sources.Count == 0) result.Sources = sources.Select((note, i) => new AskSource { Number = i + 1, Title = note.Title, Url = note.Url, Domain = note.Domain }).ToList();
			return result;
		}

		// One request to a model that searches and browses the web itself, the big model
		// first; null when none of them gives an answer.
		static AskResult BrowserAnswer(string question, AskOptions options, string today, Action<string> progress)
		{
			// MaxRounds 4 or more maps to "high", 3 to "medium", anything lower to "low".
			string preset = options.MaxRounds >= 4 ? "high" : options.MaxRounds >= 3 ? "medium" : "low";

			// BigModel is tried first and SmallModel only if it is unavailable, throws, or gives
			// an empty answer.
			foreach (string model in new[] { BigModel, SmallModel })
			{
				if (!GroqClient.IsAvailable(model)) continue;
				try
				{
					// The last argument tells the browser whether SearchMode is "always".
					var outcome = GroqBrowser.Answer(question, options, today, model, preset, options.SearchMode == "always");
					if (string.IsNullOrWhiteSpace(outcome.Answer)) continue;

					var result = new AskResult
					{
						Answer = outcome.Answer,
						Sources = outcome.Sources,
						Searched = outcome.Queries.Count > 0,
						Queries = outcome.Queries,
						Rounds = 1,
						PagesRead = outcome.Opened.Distinct().Count()
					};

					if (result.Searched)
					{
						// The progress lines show at most three queries, case-insensitively
						// distinct, and four distinct domains.
						foreach (string q in outcome.Queries.Distinct(StringComparer.OrdinalIgnoreCase).Take(3))
							progress?.Invoke("Searched \"" + q + "\"");
						if (outcome.Opened.Count > 0)
							progress?.Invoke("Read " + string.Join(", ", outcome.Opened.Select(Domain).Distinct().Take(4)));
					}
					return result;
				}
				catch (AssistantException) { }
			}
			return null;
		}

		// The wiki's pages for the titles the planner picked, read in parallel with the
		// web research rather than in its way.
		static List<AskNote> ReadWiki(string question, List<string> titles, string today, AskOptions options)
		{
			var notes = new List<AskNote>();
			try
			{
				var pages = new List<SearchResult>();
				// At most three titles, taking only the top wiki hit for each; two titles that
				// lead to the same page read it once.
				foreach (string t in titles.Take(3))
				{
					SearchResult page = WebSearch.SearchTerrariaWiki(t, 1).FirstOrDefault();
					if (page != null && !pages.Any(p => SameUrl(p.Url, page.Url))) pages.Add(page);
				}
				// Alternating models, for the same reason as in Research.
				var parallel = new AskNote[pages.Count];
				// Even slots use SmallModel and odd slots BigModel. Each result is written to its
				// own index, so the notes keep page order whatever order the reads finish in.
				Parallel.For(0, pages.Count, i => parallel[i] = ReadPage(question, pages[i], today, (i % 2 == 0) ? SmallModel : Other(SmallModel)));
				notes.AddRange(parallel.Where(n => n != null));
			}
			catch { }
			// Notes are added only after every read finishes, so any exception leaves an empty
			// list, and Run's wait on this task doesn't fault.
			return notes;
		}

		/// <summary>
		/// Borrows AskNote's Domain property by wrapping the URL in a throwaway note.
		/// </summary>
		static string Domain(string url) { return new AskNote { Url = url }.Domain; }

		// Searches, opens pages, notes what they say, and decides whether to keep going.
		static void Research(string question, AskOptions options, string today, List<string> queries, List<string> wiki, List<AskNote> notes, AskResult result, Action<string> progress)
		{
			// New results are inserted at the front, so the latest round's hits lead the
			// candidates.
			var known = new List<SearchResult>();		   // every result found, read or not
			// Holds Key forms of URLs already opened, compared case-insensitively like SameUrl.
			var read = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
			var searchedQueries = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
			var searchedWiki = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
			// Clamps the rounds to 1 to 4: MaxRounds 0 gives one round and 7 gives four.
			int rounds = Math.Max(1, Math.Min(4, options.MaxRounds));
			for (int round = 1; round <= rounds; round++)
			{
				result.Rounds = round;
				// Where with searchedQueries.Add drops repeats and records new queries. Take stops
				// enumeration early, so queries past the limit (two in round one, one later) are
				// not marked as searched.
				queries = queries.Where(searchedQueries.Add).Take(round == 1 ? 2 : 1).ToList();
				wiki = wiki.Where(searchedWiki.Add).ToList();
				result.Queries.AddRange(queries);

				if (queries.Count > 0 || wiki.Count > 0)
				{
					foreach (string q in queries) progress?.Invoke("Searched \"" + q + "\"");
					var results = SearchAll(queries, wiki, options);
					// Results whose URL is already known are skipped, so a page appears once
					// however many queries find it.
					known.InsertRange(0, results.Where(h => !known.Any(k => SameUrl(k.Url, h.Url))));
				}

				var candidates = known.Where(k => !read.Contains(Key(k.Url))).ToList();
				// Nothing left to open ends the research, even with rounds to spare.
				if (candidates.Count == 0) break;

				// Open the pages a player would open, not just the two places the words
				// match: a second wiki page, a page on another site.
				List<SearchResult> chosen = Choose(question, candidates, notes, options);
				progress?.Invoke("Read " + string.Join(", ", chosen.Select(c => c.Domain).Distinct()));
				// Alternating models, so a round doesn't wait on a single model that is rate limited.
				var found = new AskNote[chosen.Count];
				// At most five pages are read at once, alternating between RouterModel and the
				// other model.
				Parallel.For(0, chosen.Count, new ParallelOptions { MaxDegreeOfParallelism = 5 }, i => found[i] = ReadPage(question, chosen[i], today, (i % 2 == 0) ? options.RouterModel : Other(options.RouterModel)));
				// Pages count as read even when ReadPage returned null, so a failed page is not
				// chosen again.
				foreach (var page in chosen) read.Add(Key(page.Url));
				result.PagesRead += chosen.Count;
				notes.AddRange(found.Where(n => n != null));

				// The last round skips evaluation, since its suggestions could not be used.
				if (round == rounds) break;
				JObject eval = Evaluate(question, notes, searchedQueries, today, options);
				if (eval == null) break;
				// Only an explicit "answered": false continues; true, a missing key or a
				// non-boolean stops.
				if ((bool?)eval["answered"] != false) break;
				queries = Strings(eval["queries"], 2);
				wiki = Strings(eval["wiki"], 2);
				// A query already tried produces nothing new; stop rather than looping.
				bool any = known.Any(k => !read.Contains(Key(k.Url)));
				// Stops when every suggested query and title was already tried and no unread
				// results remain. Empty suggestion lists count as tried, so research goes on only
				// while unread results exist.
				if (queries.All(searchedQueries.Contains) && wiki.All(searchedWiki.Contains) && !any) break;
			}

			// What the search found that wasn't opened still counts as information.
			var rest = known.Where(k => !read.Contains(Key(k.Url)) && !string.IsNullOrWhiteSpace(k.Snippet)).Take(6).ToList();
			if (rest.Count > 0)
				notes.Add(new AskNote
				{
					Title = "Other search results",
					Url = rest[0].Url,
					Text = string.Join("\n", rest.Select(r => "- " + r.Title + " (" + r.Domain + "): " + r.Snippet))
				});
		}

		// The web results of several queries, merged by rank so each query gets its turn.
		// The wiki's own search contributes its pages by their titles.
		static List<SearchResult> SearchAll(List<string> queries, List<string> wiki, AskOptions options)
		{
			// Wiki searches fill the first slots and web queries the rest, so at every rank the
			// wiki hits come first.
			var lists = new List<SearchResult>[wiki.Count + queries.Count];
			Parallel.For(0, lists.Length, i =>
			{
				// Two hits per wiki title, ten per web query. A search that throws
				// AssistantException counts as empty, so the other lists still merge.
				try { lists[i] = i < wiki.Count ? WebSearch.SearchTerrariaWiki(wiki[i], 2) : WebSearch.Search(queries[i - wiki.Count], options.Region, options.SafeSearch, 10, null); }
				catch (AssistantException) { lists[i] = new List<SearchResult>(); }
			});
			var merged = new List<SearchResult>();
			// Round-robin by rank: with lists A and B the order is A0, B0, A1, B1, skipping URLs
			// already taken.
			for (int rank = 0; rank < 10; rank++)
				foreach (var list in lists)
					if (rank < list.Count && !merged.Any(m => SameUrl(m.Url, list[rank].Url))) merged.Add(list[rank]);
			// At most 20, best ranks first.
			return merged.Take(20).ToList();
		}

		static AskNote ReadPage(string question, SearchResult page, string today, string model)
		{
			string text;
			try
			{
				string title;
				// The page's own title replaces the search title and stays on the shared
				// SearchResult, so later notes and prompts use it too.
				text = WebReader.Read(page.Url, out title);
				if (!string.IsNullOrWhiteSpace(title)) page.Title = title;
			}
			catch { text = null; }

			if (string.IsNullOrWhiteSpace(text))
			{
				// Not readable (a PDF, a dead link, a login): the search already said what it says.
				return string.IsNullOrWhiteSpace(page.Snippet) ? null : new AskNote { Title = page.Title, Url = page.Url, Text = "(search snippet) " + page.Snippet };
			}

			// Cuts the page down to passages for the question, within PageBudget.
			string passages = WebReader.Passages(text, new[] { question }, PageBudget);
			const string system = "You read a web page for a research assistant. Today is " + "\v" + ".\n" +
				"Write down every fact on the page that helps answer the question: exact names, numbers, prices, stats, dates, conditions, and complete lists (keep every item). Note the date the information refers to when the page gives one.\n" +
				"Copy the facts faithfully. Never add anything that isn't on the page. If the page has nothing that helps, reply exactly: NONE\n" +
				"Plain text, short lines, at most 1000 characters.";
			string user = "Question: " + question + "\n\nPage: " + page.Title + " (" + page.Url + ")\n\n" + passages;
			// If the model call fails, the raw passages, cut to 1800 characters, become the note
			// so the page isn't lost.
			try
			{
				string note = GroqClient.Complete(model, system.Replace("\v", today), user, 1500, 0.1f, false).Trim();
				// Replies under eight characters or starting with NONE mean the page didn't help;
				// null keeps them out of the notes.
				if (note.Length < 8 || note.StartsWith("NONE", StringComparison.OrdinalIgnoreCase)) return null;
				return new AskNote { Title = page.Title, Url = page.Url, Text = Shorten(note, 1400) };
			}
			catch { return new AskNote { Title = page.Title, Url = page.Url, Text = Shorten(passages, 1800) }; }
		}

		// The other of the two models, so parallel reads are spread over both.
		static string Other(string model)
		{
			// Any name other than SmallModel maps to SmallModel, so a router model that is neither
			// constant pairs with SmallModel.
			return model == SmallModel ? BigModel : SmallModel;
		}

		// Social and video sites, which rarely hold anything checkable.
		static bool IsLowValue(string domain)
		{
			// Suffix matching also catches subdomains such as m.youtube.com.
			return new[] { "youtube.com", "youtu.be", "tiktok.com", "facebook.com", "instagram.com", "x.com", "twitter.com", "pinterest.com" }.Any(d => domain.EndsWith(d, StringComparison.OrdinalIgnoreCase));
		}

		// Decides whether the question needs the web, and which queries and wiki pages to use.
		static JObject Plan(string question, AskOptions options, string today)
		{
			const string system = "You plan the research for an assistant inside the game Terraria (the player runs Terraria 1.4.6.2 on PC). Today is " + "\v" + ".\n" +
				"Reply with JSON only: {\"search\": true|false, \"queries\": [\"...\"], \"wiki\": [\"...\"]}.\n" +
				"search: true for anything factual or current. The answering model has NO reliable knowledge of its own, so when in doubt, search. false only for greetings, small talk, pure arithmetic, rewriting a given text, or creative writing.\n" +
				"queries: 1 or 2 short, standalone web search queries, the way a person would type them (resolve 'it' or 'that' with the conversation). Use the language with the best sources for the topic.\n" +
				"wiki: only for questions about Terraria, the titles of 1 to 3 pages of the official wiki (terraria.wiki.gg) likely to answer it, one per thing asked about; otherwise [].";
			var user = new System.Text.StringBuilder();
			AppendHistory(user, options);
			user.Append("Question: ").Append(question);
			// Requests a JSON reply from the router model; a failed request or unparsable reply
			// returns null and Run falls back to its defaults.
			try { return GroqClient.ParseJson(GroqClient.Complete(options.RouterModel, system.Replace("\v", today), user.ToString(), 1200, 0.1f, true)); }
			catch { return null; }
		}

		// Picks the pages worth reading: the model's picks first, then the remaining results
		// to fill the budget.
		static List<SearchResult> Choose(string question, List<SearchResult> hits, List<AskNote> notes, AskOptions options)
		{
			// Between 1 and the hit count: MaxPages 4 with two hits gives 2, and MaxPages 0 gives
			// 1.
			int budget = Math.Max(1, Math.Min(options.MaxPages, hits.Count));
			const string system = "You choose which search results to open to answer a question. Reply with JSON only: {\"pick\": [ids]} with up to " + "\v" + " ids, best first.\n" +
				"Prefer: pages that directly answer it; official, reference and well-known sources; recent pages for anything that changes; pages likely to hold what the notes so far are missing. " +
				"Avoid: videos (YouTube, TikTok), social media, shops, pages about a different topic or an old version, and two pages from the same site (except different wiki pages, one per thing the question compares).";
			var user = new System.Text.StringBuilder("Question: ").Append(question).Append('\n');
			if (notes.Count > 0)
			{
				user.Append("\nAlready known:\n");
				foreach (AskNote n in notes) user.Append("- ").Append(n.Domain).Append(": ").Append(Shorten(n.Text.Replace('\n', ' '), 200)).Append('\n');
			}
			user.Append("\nResults:\n");
			// Ids are zero-based indexes into hits, which is how the reply's picks are mapped
			// back.
			for (int i = 0; i < hits.Count; i++)
				user.Append(i).Append(". ").Append(hits[i].Title).Append(" | ").Append(hits[i].Domain).Append(" | ").Append(Shorten(hits[i].Snippet, 200)).Append('\n');

			// The ids chosen by the model, within the budget.
			var chosen = new List<SearchResult>();
			try
			{
				// Uses the model other than RouterModel, which spreads requests over both.
				JObject reply = GroqClient.ParseJson(GroqClient.Complete(Other(options.RouterModel), system.Replace("\v", budget.ToString()), user.ToString(), 1200, 0.1f, true));
				foreach (JToken t in reply?["pick"] as JArray ?? new JArray())
				{
					// Ids that are negative, too large, repeated or past the budget are skipped. A
					// token that can't be converted throws into the catch below, keeping the picks
					// made so far.
					int id = (int?)t ?? -1;
					if (id < 0 || id >= hits.Count || chosen.Contains(hits[id]) || chosen.Count >= budget) continue;
					chosen.Add(hits[id]);
				}
			}
			catch { }

			// Fill the rest of the budget in search order, without low-value hosts and with
			// one page per site, except for the wiki (different pages there can be the point).
			foreach (SearchResult hit in hits)
			{
				if (chosen.Count >= budget) break;
				if (chosen.Contains(hit) || IsLowValue(hit.Domain)) continue;
				// Only the filler obeys the one-page-per-site and low-value rules; the model's own
				// picks are kept as given.
				if (hit.Domain != "terraria.wiki.gg" && chosen.Any(c => c.Domain == hit.Domain)) continue;
				chosen.Add(hit);
			}
			return chosen;
		}

		// Enough to answer, or what to search next.
		static JObject Evaluate(string question, List<AskNote> notes, HashSet<string> usedQueries, string today, AskOptions options)
		{
			// Always judged by BigModel, regardless of RouterModel.
			const string system = "You check a research assistant's notes. Today is " + "\v" + ".\n" +
				"Reply with JSON only: {\"answered\": true|false, \"missing\": \"...\", \"queries\": [\"...\"], \"wiki\": [\"...\"]}.\n" +
				"answered: true only if the notes answer the question specifically and completely (with current data when it changes over time). A vague or partial answer, or notes about a different thing, is false.\n" +
				"If false: missing = what is still unknown, in a few words; queries = 1 or 2 NEW web search queries that would find it (different wording, broader or more specific, or another language; never repeat the queries already used); wiki = official Terraria wiki page titles that may hold it (only for Terraria questions, else []).";
			// Listing the used queries lets the model suggest new ones; Research still filters out
			// repeats itself.
			var user = new System.Text.StringBuilder("Question: ").Append(question).Append("\n\nQueries already used: ").Append(string.Join(" | ", usedQueries)).Append("\n\nNotes:\n");
			if (notes.Count == 0) user.Append("(nothing useful found yet)\n");
			// Each note is cut to 700 characters to keep the prompt bounded as notes pile up.
			foreach (AskNote n in notes) user.Append("- ").Append(n.Title).Append(" (").Append(n.Domain).Append("): ").Append(Shorten(n.Text, 700)).Append('\n');
			try { return GroqClient.ParseJson(GroqClient.Complete(BigModel, system.Replace("\v", today), user.ToString(), 1200, 0.1f, true)); }
			catch { return null; }
		}

		static string AnswerSystem(AskOptions options, string today, bool researched)
		{
			var text = new System.Text.StringBuilder();
			text.Append("You are ").Append(options.Name).Append(", a helpful assistant inside the game Terraria (the player uses Terraria 1.4.6.2 on PC). Today is ").Append(today).Append(".\n");
			text.Append("Answer the player's question. Language: ").Append(options.Language).Append(". Tone: ").Append(options.Tone).Append(".\n");
			if (researched)
			{
				// These rules apply only when research ran or notes exist, matching the Notes
				// section AnswerUser adds.
				text.Append("Facts must come ONLY from the numbered notes given with the question. Cite them right after the fact as [1], [2]. ");
				text.Append("Give the most useful, specific answer the notes allow: lists of names, numbers, steps. ");
				text.Append("If the notes don't have part of the answer, say briefly what you couldn't confirm, never fill the gap from memory. ");
				text.Append("Never invent names, numbers, prices, dates, versions or stats. If notes disagree, prefer the most official and recent one. ");
				text.Append("When the facts change over time, say the date or time they refer to.\n");
			}
			else text.Append("No research was done. Don't state uncertain facts; if the question needs current or specific data, say so.\n");
			text.Append("Format: plain text for a small game chat box. No markdown at all: no headings, no bold or italics, no tables, no code blocks, no links. ");
			text.Append("Short paragraphs; for a list, one item per line starting with \"- \". If the player asks for a table or comparison, give the same data as a list, one line per item like \"- Zenith: 190 damage, ...\" (never say you can't make tables). Go straight to the answer, no preamble, don't repeat the question. ");
			// The same MaxChars that Run later allows 40% beyond.
			text.Append("Keep it under ").Append(options.MaxChars).Append(" characters.");
			// The player's instructions come last, after every built-in rule.
			if (!string.IsNullOrWhiteSpace(options.Instructions)) text.Append("\nThe player's own instructions: ").Append(options.Instructions.Trim());
			return text.ToString();
		}

		static string AnswerUser(string question, AskOptions options, List<AskNote> notes, AskResult result)
		{
			var text = new System.Text.StringBuilder();
			AppendHistory(text, options);
			// The section appears even with no notes after a search, with a line saying so, so the
			// model knows research came up empty.
			if (result.Searched || notes.Count > 0)
			{
				text.Append("Notes:\n");
				if (notes.Count == 0) text.Append("(the research found nothing useful)\n");
				for (int i = 0; i < notes.Count; i++)
					text.Append('[').Append(i + 1).Append("] ").Append(notes[i].Title).Append(" - ").Append(notes[i].Url).Append('\n').Append(notes[i].Text.Trim()).Append("\n\n");
			}
			text.Append("Question: ").Append(question);
			return text.ToString();
		}

		static void AppendHistory(System.Text.StringBuilder text, AskOptions options)
		{
			if (options.History.Count == 0) return;
			text.Append("Earlier in this conversation:\n");
			foreach (var pair in options.History)
				text.Append("Player: ").Append(pair.Item1).Append("\nAssistant: ").Append(Shorten(pair.Item2, 400)).Append('\n');
			text.Append('\n');
		}

		/// <summary>
		/// Null becomes empty, and trailing slashes are dropped, so "a.com/x/" and "a.com/x" match.
		/// </summary>
		static string Key(string url) { return (url ?? "").TrimEnd('/'); }
		static bool SameUrl(string a, string b) { return string.Equals(Key(a), Key(b), StringComparison.OrdinalIgnoreCase); }
		/// <summary>
		/// The added "..." makes a shortened result up to three characters longer than max.
		/// </summary>
		static string Shorten(string text, int max) { text = text ?? ""; return text.Length > max ? text.Substring(0, max) + "..." : text; }
	}
}
