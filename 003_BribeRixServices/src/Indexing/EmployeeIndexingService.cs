/*
 * Keeps the employee directory's search index in step with the database. Employees are read
 * through ListEmployee and given breadcrumbs, suggestions, tags and search strings from further
 * repository lookups, then written to Elasticsearch in bulk or one at a time. BulkIndexAll
 * compares the current list with the last bulk-index history stored for application 4. It drops,
 * recreates and refills the index only when something changed or the task forces it, and then
 * records a new history. The constructor ensures the index exists, so the single-document methods
 * work without a bulk pass first.
 */
using Autofac.Extras.DynamicProxy;
using BribeRix.Database;
using BribeRix.Database.Command.Applications;
using BribeRix.Database.Command.BulkIndexTaskHistories;
using BribeRix.Database.Command.Directory;
using BribeRix.Database.Command.Sites;
using BribeRix.Database.Command.Tags;
using BribeRix.Models;
using BribeRix.Services.Interceptors;
using Nest;
using Nest.JsonNetSerializer;
using Elasticsearch.Net;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace BribeRix.Services.Indexing
{
    /// <summary>
    /// When this class is resolved through a registration with interface interceptors, calls
    /// through its interfaces pass through InvocationLogger.
    /// </summary>
    [Intercept(typeof(InvocationLogger))]
    public class EmployeeIndexingService : BaseIndexingService, IBulkIndexingService, IEmployeeIndexingService
    {
        /// <summary>
        /// The employee directory has one instance, application 4.
        /// </summary>
        protected int AppId = 4;

        public EmployeeIndexingService(IRepository repository, ILogger logger, string indexName)
        {
            Repository = repository;
            Logger = logger;
            IndexName = indexName;
            // Making IndexName the default index for Employee is what lets IndexEmployee call
            // IndexDocumentAsync without naming an index.
            var connectionSettings = new ConnectionSettings(new SingleNodeConnectionPool(new Uri("http://localhost:9200")), JsonNetSerializer.Default)
                .DefaultMappingFor<Employee>(m => m.IndexName(IndexName));
            EsClient = new ElasticClient(connectionSettings);

            // The index is created only when missing, because Elasticsearch rejects creating an
            // index that already exists.
            if (!IndexExists(IndexName))
            {
                CreateIndex(IndexName);
            }
        }

        public bool HasItems()
        {
            var command = new ListEmployee(Repository);
            // A failed list reads as no items here, whereas BulkIndexAll throws on the same
            // failure.
            if (!command.execute())
            {
                return false;
            }
            return command.Result().Count() > 0;
        }

        /// <summary>
        /// Rebuilds the index when the employee count or ETag differs from the last history of the directory,
        /// or when the task forces it; otherwise returns null.
        /// </summary>
        public async Task<BulkResponse> BulkIndexAll(BulkIndexTask task)
        {
            var command = new ListEmployee(Repository);
            if (!command.execute())
            {
                throw new Exception("BulkIndexAll failed!");
            }
            var employees = command.Result();
            // The ETag is compared with the stored history's ETag, so a change in content is
            // caught even when the employee count stays the same.
            var hash = ETag(employees);

            var historyCommand = new FindLastBulkIndexTaskHistoryForAsset(Repository, AppId);
            historyCommand.execute();
            var history = historyCommand.Result();

            // Example: the history holds 120 items with an equal ETag and the list still has 120
            // employees, so nothing is rebuilt and null is returned unless task.Force is set.
            if (history.ItemCount != employees.Count() || history.ETag != hash || task.Force)
            {
                // Dropping and recreating the index removes documents of employees no longer
                // listed and applies CreateIndex's mapping afresh.
                if (IndexExists(IndexName))
                {
                    EsClient.Indices.Delete(IndexName);
                }
                CreateIndex(IndexName);

                var bulkIndexer = IndexOperations(employees, out var totalErrors);

                var errors = "";
                BulkResponse response = null;
                // When the list is empty or every employee failed, no bulk request is sent and
                // response stays null, yet a history is still written.
                if (((IBulkRequest)bulkIndexer).Operations.Count > 0)
                {
                    response = await EsClient.BulkAsync(bulkIndexer);
                    errors = response.IsValid ? "" : response.DebugInformation;
                }

                // Failed employees are not counted. Example: 120 employees with 3 failures store
                // ItemCount 117, so the next run sees 117 against 120 and rebuilds again.
                var addHistory = new AddBulkIndexTaskHistory(Repository, task.ID, AppId, employees.Count() - totalErrors, hash, errors, totalErrors);
                addHistory.execute();

                return response;
            }
            return null;
        }

        public async Task<BulkResponse> BulkDeleteAll()
        {
            var command = new ListEmployee(Repository);
            if (!command.execute())
            {
                throw new Exception("BulkDeleteAll failed!");
            }

            var bulkIndexer = new BulkDescriptor();
            foreach (var employee in command.Result())
            {
                bulkIndexer.Delete<Employee>(i => i.Document(employee).Id(employee.Id).Index(IndexName));
            }

            var response = await EsClient.BulkAsync(bulkIndexer);
            // With no employees the descriptor holds no operations, so the index is dropped
            // whatever the bulk response says.
            if (response.IsValid || !command.Result().Any())
            {
                EsClient.Indices.Delete(IndexName);
            }
            return response;
        }

        /// <summary>
        /// Indexes the given employees into the index, leaving the others there.
        /// </summary>
        public async Task<BulkResponse> BulkIndexEmployees(IEnumerable<Employee> employees)
        {
            // This neither recreates the index nor writes a history, and the error count is
            // discarded.
            return await EsClient.BulkAsync(IndexOperations(employees, out _));
        }

        /// <summary>
        /// One index operation per employee whose search fields could be built; the others are logged and
        /// counted in errors.
        /// </summary>
        protected BulkDescriptor IndexOperations(IEnumerable<Employee> employees, out int errors)
        {
            errors = 0;
            var bulkIndexer = new BulkDescriptor();
            foreach (var employee in employees)
            {
                try
                {
                    // Search fields are set before the operation is queued, so an employee whose
                    // fields throw gets no operation at all.
                    SetSearchFields(employee);
                    bulkIndexer.Index<Employee>(i => i.Document(employee).Id(employee.Id).Index(IndexName));
                }
                catch (Exception ex)
                {
                    errors++;
                    Logger.Error("Employee bulk index error for app id: " + AppId + " and item id: " + employee.Id + ": " + ex.Message + ex.StackTrace);
                }
            }
            return bulkIndexer;
        }

        public async Task<IndexResponse> IndexEmployee(Employee employee)
        {
            try
            {
                SetSearchFields(employee);
            }
            catch (Exception ex)
            {
                Logger.Error("Employee individual indexing error for app id: " + AppId + " and item id: " + employee.Id + ": " + ex.Message + ex.StackTrace);
            }
            // The document is indexed even when SetSearchFields threw, carrying whatever fields
            // were set before the exception.
            return await EsClient.IndexDocumentAsync(employee);
        }

        /// <summary>
        /// Returns null when the employee is not in the index.
        /// </summary>
        public async Task<DeleteResponse> DeleteEmployee(Employee employee)
        {
            // Checking first makes a missing document return null instead of a not-found delete
            // response.
            var response = await EsClient.DocumentExistsAsync<Employee>(new DocumentPath<Employee>(employee.Id).Index(IndexName));
            if (response.Exists)
            {
                return await EsClient.DeleteAsync<Employee>(new DocumentPath<Employee>(employee.Id).Index(IndexName));
            }
            return null;
        }

        /// <summary>
        /// The full name is the primary search field, the job title the secondary one, and the rest of the
        /// directory entry the regular one.
        /// </summary>
        protected void SetSearchFields(Employee employee)
        {
            employee.AppId = AppId;
            // BuildBreadcrumb must run before _regularSearch is built, because it overwrites
            // Department with the name from the department lookup.
            employee.Breadcrumb = BuildBreadcrumb(employee);
            employee.Suggest = BuildSuggest(employee);
            employee.Tags = BuildTags(employee);

            employee._primarySearch = employee.FullName;
            // A blank title leaves _secondarySearch at whatever value it already had.
            if (!string.IsNullOrWhiteSpace(employee.Title))
            {
                employee._secondarySearch = employee.Title;
            }
            var regularFields = new string[] { employee.Department, employee.JobDesc, employee.SkillSet, employee.Location, employee.Email, employee.EmployeeNumber };
            // Null entries join as empty strings, so a missing JobDesc gives two adjacent spaces,
            // as in "Sales  Java ...".
            employee._regularSearch = string.Join(" ", regularFields);
        }

        protected bool CreateIndex(string name)
        {
            // The index has one shard and no replicas. BM25 with B(0) turns off length
            // normalization, so a long field is not scored down against a short one. The three
            // search strings use a standard analyzer that drops English stop words, and every
            // other property is auto-mapped.
            EsClient.Indices.Create(name, c => c
                .Settings(s => s
                    .NumberOfReplicas(0)
                    .NumberOfShards(1)
                    .Similarity(sd => sd
                        .BM25("default", bm => bm
                            .K1(1.2)
                            .B(0)))
                    .Analysis(a => a
                        .Analyzers(ad => ad
                            .Standard("lowercase_stop", st => st.StopWords("_english_")))))
                .Map<Employee>(mp => mp
                    .AutoMap()
                    .Properties(ps => ps
                        .Completion(cn => cn.Name(p => p.Suggest))
                        .Text(t => t.Name(n => n._primarySearch).Analyzer("lowercase_stop"))
                        .Text(t => t.Name(n => n._secondarySearch).Analyzer("lowercase_stop"))
                        .Text(t => t.Name(n => n._regularSearch).Analyzer("lowercase_stop"))))
                .Aliases(a => a.Alias("employee"))
            );
            // The result only tells whether the index exists afterwards, so an index that already
            // existed also gives true.
            return IndexExists(name);
        }

        /// <summary>
        /// The trail is parent site, then the directory, then the employee's department.
        /// </summary>
        protected Breadcrumb BuildBreadcrumb(Employee employee)
        {
            var breadcrumb = new Breadcrumb();
            breadcrumb.Path = new List<KeyValuePair<string, string>>();
            // Each employee costs two lookups here, the application and then its parent site, plus
            // the department lookup below.
            var appCommand = new FindApplication(Repository, AppId);
            appCommand.execute();
            var application = appCommand.Result();
            var siteCommand = new FindSite(Repository, application.ParentSiteID);
            siteCommand.execute();
            var parentSite = siteCommand.Result();
            // Example: a parent site titled Intranet with Id 2 gives the pair ("Intranet",
            // "/Site/view.cfm?siteID=2").
            breadcrumb.Path.Add(new KeyValuePair<string, string>(parentSite.Title, string.Format("/Site/view.cfm?siteID={0}", parentSite.Id)));
            breadcrumb.Path.Add(new KeyValuePair<string, string>(application.Title, string.Format(application.Link + "?appID={0}", application.Id)));

            var departmentCommand = new FindEmployeeDepartment(Repository, employee.DepartmentID);
            departmentCommand.execute();
            var department = departmentCommand.Result();
            // When no department is found, the trail has two entries and employee.Department keeps
            // its previous value.
            if (department != null)
            {
                employee.Department = department.Department;
                breadcrumb.Path.Add(new KeyValuePair<string, string>(department.Department, string.Format("/EmployeeDirectory/index.cfm?appID={0}&DepartmentID={1}", AppId, department.Id)));
            }
            return breadcrumb;
        }

        protected CompletionField BuildSuggest(Employee employee)
        {
            // The full name is always the first completion input, followed by the title only when
            // it is not blank.
            var suggestionFields = new List<string>() { employee.FullName };
            if (!string.IsNullOrWhiteSpace(employee.Title))
            {
                suggestionFields.Add(employee.Title);
            }
            return new CompletionField { Input = suggestionFields.ToArray() };
        }

        protected string[] BuildTags(Employee employee)
        {
            var command = new ListTags(Repository, AppId, employee.Id);
            command.execute();
            // Tags are stored as their TagID numbers in string form, and an employee with no tags
            // gets an empty array.
            return command.Result().Select(tag => tag.TagID.ToString()).ToArray();
        }
    }
}
