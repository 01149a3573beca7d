/*
 * Reads article groups, articles and group assignments from the local database for display and
 * selection. Group lists get display names that put the parent group's name first, can be narrowed
 * to a comma-separated set of server ids, and are sorted by that name. Articles of a group are
 * found through the group-assignment rows and then filtered in memory. Barcode lookups go to
 * BarcodeDataService. Some readers use the async connection with AttemptAndRetry and others use
 * the blocking db connection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NortaTro.Data.Entities;
using NortaTro.Models;
using NortaTro.Services.Database;

namespace NortaTro.Services.Data
{
    public class ArticleDataService : BaseDataService
	{
		private BarcodeDataService _barcodeDataService { get; }
		public ArticleDataService(
			LogService logService,
			IDbService dbService,
			BarcodeDataService barcodeDataService)
			: base (logService, dbService)
		{
			_barcodeDataService = barcodeDataService;
		}

		/// <summary>
		/// allowedGroupsString is a comma-separated list of group server ids. Null or empty means
		/// every valid, visible group. On failure the method returns an empty list, because
		/// articleGroups is replaced only after the loop completes.
		/// </summary>
		public async Task<List<ArticleGroup>> GetAllArticleGroups(string allowedGroupsString = null)
		{
			var articleGroups = new List<ArticleGroup>();
			try
			{
				var allowedGroups = new List<string>();
                var tempArticleGroups = new List<ArticleGroup>();
                var query = await _dbService.AttemptAndRetry(() => {
                    return database.Table<ArticleGroup>()
                                   .Where(i => i.Valid && i.Visible)
                                   .ToListAsync();
                }, 10);

                var queryLevel2 = await _dbService.AttemptAndRetry(GetTopLevelArticleGroups, 10);

                if (query.Any())
				{
					if (string.IsNullOrEmpty(allowedGroupsString))
					{
						foreach (var item in query)
						{
                            if (!item.GarrilixParentId.HasValue)
							{
								tempArticleGroups.Add(item);
							}
							else
							{
								// The parent is looked up in the full query, not the filtered set,
								// so a child keeps its parent's name prefix even when the parent
								// is not allowed. If the parent is missing or not valid and
								// visible, the child keeps its own name.
								var parent = query.Where(p => p.GarrilixId == item.GarrilixParentId).FirstOrDefault();
								if (parent != null)
									item.Name = parent.Name + " " + item.Name;
								tempArticleGroups.Add(item);
							}
						}
					}
					else
					{
						// Tokens are compared verbatim with GarrilixId.ToString(), with no
						// trimming. For example, "4,7" keeps the groups with server ids 4 and 7.
						allowedGroups = allowedGroupsString.Split(',').ToList();
						foreach (var item in query)
						{
							if (allowedGroups.Contains(item.GarrilixId.ToString()))
							{
                                if(!item.GarrilixParentId.HasValue)
								{
									tempArticleGroups.Add(item);
								} else {
									var parent = query.Where(p => p.GarrilixId == item.GarrilixParentId).FirstOrDefault();
									if (parent != null) {
										// The Name change is made on the loaded entity in memory
										// and is not written back to the database.
										item.Name = parent.Name + " " + item.Name;
									}
									tempArticleGroups.Add(item);
								}
							}
						}
					}
				}

				// Sorting uses the combined names, so each child is ordered by its parent's name
				// first.
				articleGroups = tempArticleGroups.OrderBy(n => n.Name).ToList();
			}
			catch (Exception ex)
			{
				await _logService.WriteLogAsync(ex, "ArticleDataService.cs", "GetAllArticleGroups");
			}
			return articleGroups;
		}
        private Task<List<ArticleGroup>> GetTopLevelArticleGroups()
        {
            return database.Table<ArticleGroup>()
                           .Where(i => i.Valid && i.Visible && i.GarrilixParentId == null)
                           .ToListAsync();
        }
		/// <summary>
		/// Takes the group's server id. Matching uses the GarrilixArticleId values of its
		/// assignment rows against article server ids.
		/// </summary>
		public async Task<List<Article>> GetAllArticles(int garrilixArticleGroupId)
		{
			var articles = new List<Article>();
			try
			{
				var articleAssigns = await GetAllArticleAssigns(garrilixArticleGroupId);
				// GetAllArticleAssigns returns null on failure. Select then throws, and the catch
				// returns the empty list.
				var garrilixArticleIds = articleAssigns.Select(i => i.GarrilixArticleId).ToList();
				// All valid, visible articles are loaded and filtered in memory instead of in the
				// query.
				var allArticles = await _dbService.AttemptAndRetry(() => {
                    return database.Table<Article>()
                                   .Where(i => i.Visible && i.Valid)
                                   .ToListAsync();
                }, 10);
				foreach (var item in allArticles)
				{
					if (garrilixArticleIds.Contains(item.GarrilixId))
					{
						articles.Add(item);
					}
				}
			}
			catch (Exception ex)
			{
				await _logService.WriteLogAsync(ex, "ArticleDataService.cs", "GetAllArticles");
			}
			return articles;
		}

		public async Task<Article> GetArticleById(int articleId)
		{
			try
			{
				return await _dbService.AttemptAndRetry(() => {
					return database.Table<Article>()
								   .Where(i => i.Id == articleId)
								   .FirstOrDefaultAsync();
				}, 10);
			}
			catch (Exception ex)
			{
				await _logService.WriteLogAsync(ex, "ArticleDataService.cs", "GetArticleById");
				return null;
			}
		}

		/// <summary>
		/// Runs synchronously on the db connection without AttemptAndRetry and returns null on no
		/// match or failure.
		/// </summary>
		public Article GetArticleByGarrilixId(int articleGarrilixId)
		{
			try
			{
				return db.Table<Article>()
						  .Where(i => i.GarrilixId == articleGarrilixId)
						  .FirstOrDefault();
			}
			catch (Exception ex)
			{
				_logService.WriteLog(ex, "ArticleDataService.cs", "GetArticleByGarrilixId");
				return null;
			}
		}

        public async Task<Article> GetArticleByGarrilixIdAsync(int articleGarrilixId)
        {
            try
            {
                return await _dbService.AttemptAndRetry(() => {
                    return database.Table<Article>()
                                   .Where(i => i.GarrilixId == articleGarrilixId)
                                   .FirstOrDefaultAsync();
                }, 10);
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex, "ArticleDataService.cs", "GetArticleByGarrilixIdAsync");
                return null;
            }
        }

        public async Task<TransferResult> GetArticleFromGarrilixAsync(BarcodeSearchModel model)
		{
			// No try/catch here, so exceptions from the barcode service reach the caller.
			return await _barcodeDataService.PutBarcodeAsync(model);
		}

		public Article GetArticleByLocalId(int articleId)
		{
			try
			{
				return db.Table<Article>()
						  .Where(i => i.Id == articleId)
						  .FirstOrDefault();
			}
			catch (Exception ex)
			{
				_logService.WriteLog(ex, "ArticleDataService.cs", "GetArticleByLocalId");
				return null;
			}
		}

		/// <summary>
		/// Filters only on the group's server id. Unlike the other list readers, it returns null on
		/// failure instead of an empty list.
		/// </summary>
		public async Task<List<ArticleGroupAssign>> GetAllArticleAssigns(int garrilixArticleGroupId)
		{
			try
			{
				return await _dbService.AttemptAndRetry(() => {
					return database.Table<ArticleGroupAssign>()
								   .Where(i => i.GarrilixGroupId == garrilixArticleGroupId)
								   .ToListAsync();
				}, 10);
			}
			catch (Exception ex)
			{
				await _logService.WriteLogAsync(ex, "ArticleDataService.cs", "GetAllArticleAssigns");
				return null;
			}
		}

		/// <summary>
		/// Returns every valid, visible article regardless of group. A failure gives an empty list,
		/// not null.
		/// </summary>
		public async Task<List<Article>> GetAllArticlesNoGroups()
		{
			var articles = new List<Article>();
			try
			{
				var allArticles = await _dbService.AttemptAndRetry(() => {
					return database.Table<Article>()
									.Where(i => i.Visible && i.Valid)
									.ToListAsync();
				}, 10);
				foreach (var item in allArticles)
				{
						articles.Add(item);
				}
			}
			catch (Exception ex)
			{
				await _logService.WriteLogAsync(ex, "ArticleDataService.cs", "GetAllArticlesNoGroups");
			}
			return articles;
		}
	}
}
