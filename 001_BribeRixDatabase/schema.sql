-- The tables the back end's queries read and write, in plain T-SQL, with the settings the services read.
-- Per-application tables without a suffix belong to the default application of their kind (AppbuilderData 31,
-- Blogs/BlogPosts 30, CompanyStore 29, Events 9, Forum 16, GraphicApp 23, Library 12, SDForms 27, TrainingCalendar 10);
-- another application's tables carry its app id as suffix, e.g. Events42.

CREATE TABLE APIKey (
    ID INT,
    ClientName NVARCHAR(MAX),
    Credential UNIQUEIDENTIFIER,
    Reserved BIT
);

CREATE TABLE AppSetting (
    Name NVARCHAR(MAX),
    Value NVARCHAR(MAX)
);

CREATE TABLE AppbuilderFields (
    FieldID INT,
    MenuID INT,
    FieldTypeID INT,
    Label NVARCHAR(MAX),
    FieldTypeName NVARCHAR(MAX),
    SortOrder INT,
    Size INT,
    MaxChars INT,
    Width INT,
    Height INT,
    Cols INT,
    Rows INT,
    DropdownID INT,
    ShowTime INT,
    CalDefaultAddDays INT,
    Required INT,
    Disabled INT,
    Searchable INT,
    Hidden INT,
    DisplaySortOrder INT,
    DisplaySortDirection INT,
    SearchSortOrder INT,
    SearchSortDirection INT,
    Deleted INT,
    EmployeeNotify INT,
    EmployeeNotifyMsgEditable INT,
    Regex NVARCHAR(MAX),
    FieldHint NVARCHAR(MAX),
    EmployeeNotifyMsg NVARCHAR(MAX),
    EmployeeNotifySubj NVARCHAR(MAX),
    LinkType TINYINT,
    LinkFieldID INT
);

CREATE TABLE AppbuilderLinks (
    LinkID INT,
    MenuID INT,
    ItemID INT,
    LinkAddress NVARCHAR(MAX),
    LinkText NVARCHAR(MAX)
);

CREATE TABLE AppBuilderFileUpload (
    FileUploadID INT,
    FileName NVARCHAR(MAX),
    FileType NVARCHAR(MAX)
);

CREATE TABLE Application (
    AppID INT,
    AppTypeID INT,
    AppFolder NVARCHAR(MAX),
    FilesFolder NVARCHAR(MAX),
    FileLinkTarget NVARCHAR(MAX),
    Template BIT,
    Disabled BIT
);

CREATE TABLE ApplicationType (
    AppTypeID INT,
    Link NVARCHAR(MAX)
);

CREATE TABLE AssetType (
    AssetTypeID INT,
    Title NVARCHAR(MAX)
);

CREATE TABLE Asset (
    AssetID INT,
    AssetTypeID INT,
    ParentSiteID INT,
    BaseAssetID INT,
    Title NVARCHAR(MAX),
    Description NVARCHAR(MAX),
    SiteSearch BIT,
    CreatedDate DATETIME,
    ModifiedDate DATETIME,
    CreatedByID INT
);

CREATE TABLE Site (
    SiteID INT,
    homeFlag BIT
);

CREATE TABLE Page (
    PageID INT,
    ParentID INT,
    PageContent NVARCHAR(MAX)
);

CREATE TABLE Person (
    PersonID INT,
    FirstName NVARCHAR(MAX),
    LastName NVARCHAR(MAX),
    Email NVARCHAR(MAX),
    Picture NVARCHAR(MAX),
    CreatedDate DATETIME,
    ModifiedDate DATETIME
);

CREATE TABLE UserProfile (
    UserID INT,
    PersonID INT,
    Username NVARCHAR(MAX),
    UserDisabled BIT
);

CREATE TABLE Employee (
    EmployeeID INT,
    PersonID INT,
    DepartmentID INT,
    DivisionID INT,
    Title NVARCHAR(MAX),
    EmployeeNumber NVARCHAR(MAX),
    Location NVARCHAR(MAX),
    PhoneNumber NVARCHAR(MAX),
    ExtLocal NVARCHAR(MAX),
    Fax NVARCHAR(MAX),
    HomePhone NVARCHAR(MAX),
    Cell NVARCHAR(MAX),
    Pager NVARCHAR(MAX),
    License NVARCHAR(MAX),
    SkillSet NVARCHAR(MAX),
    JobDesc NVARCHAR(MAX),
    PersonalInfo NVARCHAR(MAX),
    HTMLField NVARCHAR(MAX)
);

CREATE TABLE EmployeeDepartment (
    DepartmentID INT,
    Department NVARCHAR(MAX),
    Advertise NVARCHAR(MAX)
);

CREATE TABLE EmployeeDivision (
    DivisionID INT,
    Division NVARCHAR(MAX),
    DepartmentID INT,
    Advertise NVARCHAR(MAX)
);

CREATE TABLE Form (
    FormID INT,
    UserID INT,
    FormTypeID INT,
    CategoryID INT,
    Title NVARCHAR(MAX),
    OneLineDesc NVARCHAR(MAX),
    FileName NVARCHAR(MAX),
    Keywords NVARCHAR(MAX),
    Link NVARCHAR(MAX),
    CreatedDate DATETIME,
    ModifiedDate DATETIME,
    Deleted BIT
);

CREATE TABLE FormCategories (
    CategoryID INT,
    Category NVARCHAR(MAX),
    ParentID INT
);

CREATE TABLE JobPostings (
    ID INT,
    CategoryID INT,
    UserID INT,
    jobPostingNumber NVARCHAR(MAX),
    company NVARCHAR(MAX),
    division NVARCHAR(MAX),
    department NVARCHAR(MAX),
    hours NVARCHAR(MAX),
    salary NVARCHAR(MAX),
    comments NVARCHAR(MAX),
    linkDesc NVARCHAR(MAX),
    docDesc NVARCHAR(MAX),
    Title NVARCHAR(MAX),
    Qualifications NVARCHAR(MAX),
    DateEntered DATETIME,
    Post NVARCHAR(MAX)
);

CREATE TABLE JobPostingCategories (
    CategoryID INT,
    Category NVARCHAR(MAX)
);

CREATE TABLE Marketplace (
    ID INT,
    CategoryID INT,
    UserID INT,
    Title NVARCHAR(MAX),
    oneLineDesc NVARCHAR(MAX),
    ItemDesc NVARCHAR(MAX),
    Comments NVARCHAR(MAX),
    DateEntered DATETIME,
    Post NVARCHAR(MAX)
);

CREATE TABLE MarketplaceCategories (
    CategoryID INT,
    Category NVARCHAR(MAX)
);

CREATE TABLE BlogPostDocuments (
    MenuID INT,
    BlogID INT,
    PostID INT,
    FileName NVARCHAR(MAX)
);

CREATE TABLE BulkIndexTask (
    ID INT IDENTITY(1,1) NOT NULL,
    Type NVARCHAR(MAX),
    TaskStart DATETIME,
    TaskEnd DATETIME
);

CREATE TABLE BulkIndexTaskHistory (
    ID INT IDENTITY(1,1) NOT NULL,
    BulkIndexTaskID INT,
    AssetID INT,
    ItemCount INT,
    ETag NVARCHAR(MAX),
    Errors NVARCHAR(MAX),
    ErrorCount INT
);

CREATE TABLE TagID (
    ID INT,
    MenuID INT,
    TagID INT,
    CategoryID INT,
    ItemID INT
);

CREATE TABLE AppbuilderData (
    ID INT,
    Title NVARCHAR(MAX),
    OneLineDesc NVARCHAR(MAX),
    CategoryID INT,
    FileUploadID INT,
    UserID INT,
    DateEntered DATETIME,
    DateModified DATETIME,
    ArchiveDate DATETIME,
    Post NVARCHAR(MAX)
);

CREATE TABLE AppBuilderCategories (
    CategoryID INT,
    Category NVARCHAR(MAX),
    ParentID INT
);

CREATE TABLE Blogs (
    BlogID INT,
    Title NVARCHAR(MAX),
    Description NVARCHAR(MAX),
    Display INT
);

CREATE TABLE BlogPosts (
    PostID INT,
    BlogID INT,
    UserID INT,
    PostTitle NVARCHAR(MAX),
    PostBody NVARCHAR(MAX),
    Created DATETIME,
    Published DATETIME,
    Pending INT
);

CREATE TABLE CompanyStore (
    Id INT,
    UserID INT,
    CategoryID INT,
    SubcategoryID INT,
    productNumber NVARCHAR(MAX),
    ProductName NVARCHAR(MAX),
    Description NVARCHAR(MAX),
    OneLineDesc NVARCHAR(MAX),
    Manufacturer NVARCHAR(MAX),
    Brand NVARCHAR(MAX),
    Supplier NVARCHAR(MAX),
    Warranty NVARCHAR(MAX),
    Location NVARCHAR(MAX),
    DeliveryInstructions NVARCHAR(MAX),
    AdministrationNotes NVARCHAR(MAX),
    FileDesc NVARCHAR(MAX),
    FileName NVARCHAR(MAX),
    UpdatedOn DATETIME,
    DateEntered DATETIME,
    Post NVARCHAR(MAX),
    DeletionFlag BIT
);

CREATE TABLE CompanyStoreCategories (
    CategoryID INT,
    Category NVARCHAR(MAX)
);

CREATE TABLE CompanyStoreSubCategories (
    SubcategoryID INT,
    CategoryID INT,
    Subcategory NVARCHAR(MAX)
);

CREATE TABLE Events (
    ID INT,
    UserID INT,
    Title NVARCHAR(MAX),
    OneLineDesc NVARCHAR(MAX),
    Description NVARCHAR(MAX),
    DocDesc NVARCHAR(MAX),
    FileName NVARCHAR(MAX),
    DateEntered DATETIME,
    CategoryID INT,
    SubCategoryID INT,
    Post NVARCHAR(MAX)
);

CREATE TABLE EventsCategories (
    CategoryID INT,
    Category NVARCHAR(MAX)
);

CREATE TABLE EventsSubCategories (
    SubCategoryID INT,
    CategoryID INT,
    SubCategory NVARCHAR(MAX)
);

CREATE TABLE Forum (
    ID INT,
    UserID INT,
    CategoryID INT,
    ThreadTitle NVARCHAR(MAX),
    Thread NVARCHAR(MAX),
    DocDesc NVARCHAR(MAX),
    FileName NVARCHAR(MAX),
    DateEntered DATETIME,
    DateRevised DATETIME,
    Post NVARCHAR(MAX)
);

CREATE TABLE ForumCategories (
    CategoryID INT,
    Category NVARCHAR(MAX)
);

CREATE TABLE GraphicApp (
    ID INT,
    UserID INT,
    CategoryID INT,
    Title NVARCHAR(MAX),
    OneLineDesc NVARCHAR(MAX),
    Author NVARCHAR(MAX),
    CopyrightNotice NVARCHAR(MAX),
    Instructions NVARCHAR(MAX),
    Caption NVARCHAR(MAX),
    DateEntered DATETIME,
    Post NVARCHAR(MAX)
);

CREATE TABLE GraphicAppCategories (
    CategoryID INT,
    Category NVARCHAR(MAX),
    ParentID INT
);

CREATE TABLE Library (
    ID INT,
    UserID INT,
    Title NVARCHAR(MAX),
    Location NVARCHAR(MAX),
    Description NVARCHAR(MAX),
    Auth_FirstName NVARCHAR(MAX),
    Auth_LastName NVARCHAR(MAX),
    Catalogue_Num NVARCHAR(MAX),
    Reference_Num NVARCHAR(MAX),
    Library_Num NVARCHAR(MAX),
    Post NVARCHAR(MAX),
    DateEntered DATETIME
);

CREATE TABLE LibraryCategories (
    CategoryID INT,
    Category NVARCHAR(MAX)
);

CREATE TABLE SDForms (
    FormID INT,
    UserID INT,
    FormTitle NVARCHAR(MAX),
    FormDescription NVARCHAR(MAX),
    CreatedDate DATETIME,
    DateUpdate DATETIME,
    Publish NVARCHAR(MAX)
);

CREATE TABLE TrainingCalendar (
    ID INT,
    CategoryID INT,
    UserID INT,
    Title NVARCHAR(MAX),
    Description NVARCHAR(MAX),
    Location NVARCHAR(MAX),
    Instructor NVARCHAR(MAX),
    LinkDesc NVARCHAR(MAX),
    DocDesc NVARCHAR(MAX),
    FileName NVARCHAR(MAX),
    Comments NVARCHAR(MAX),
    RegistrantComments NVARCHAR(MAX),
    TextFieldOne NVARCHAR(MAX),
    TextFieldTwo NVARCHAR(MAX),
    TextFieldThree NVARCHAR(MAX),
    TextFieldFour NVARCHAR(MAX),
    TextFieldFive NVARCHAR(MAX),
    DateEntered DATETIME,
    Post NVARCHAR(MAX)
);

CREATE TABLE TrainingCategories (
    CategoryID INT,
    Category NVARCHAR(MAX)
);

INSERT INTO AppSetting (Name, Value) VALUES ('IntranetRoot', 'http://localhost/intranet');
INSERT INTO AppSetting (Name, Value) VALUES ('DirectFilePath', 'files');
INSERT INTO AppSetting (Name, Value) VALUES ('Drive', 'files');
INSERT INTO AppSetting (Name, Value) VALUES ('ELASTIC_SEARCH_MAX_FILE_SIZE', '10485760');
INSERT INTO AppSetting (Name, Value) VALUES ('ELASTIC_SEARCH_VALID_EXTENSIONS', 'txt,pdf,doc,docx,html');
INSERT INTO AppSetting (Name, Value) VALUES ('LogLevel', '2');
