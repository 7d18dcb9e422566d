-- One site with a page and one application of every kind, each holding one item, for the tests.
INSERT INTO AssetType (AssetTypeID, Title) VALUES (1, 'Site'), (2, 'Application'), (3, 'Page');
INSERT INTO Site (SiteID, homeFlag) VALUES (1, 1);
INSERT INTO Asset (AssetID, AssetTypeID, ParentSiteID, BaseAssetID, Title, Description, SiteSearch, CreatedDate, ModifiedDate, CreatedByID) VALUES
    (1, 1, 0, NULL, 'Intranet', 'The company intranet', 1, '2020-01-01 09:00:00', NULL, 1),
    (100, 3, 1, NULL, 'Welcome', 'Welcome to the intranet', 1, '2020-01-01 09:00:00', NULL, 1),
    (4, 2, 1, NULL, 'Directory', 'Staff directory', 1, '2020-01-01 09:00:00', NULL, 1),
    (7, 2, 1, NULL, 'Forms', 'Company forms', 1, '2020-01-01 09:00:00', NULL, 1),
    (8, 2, 1, NULL, 'Jobs', 'Job postings', 1, '2020-01-01 09:00:00', NULL, 1),
    (9, 2, 1, NULL, 'Events', 'Company events', 1, '2020-01-01 09:00:00', NULL, 1),
    (10, 2, 1, NULL, 'Training', 'Training calendar', 1, '2020-01-01 09:00:00', NULL, 1),
    (12, 2, 1, NULL, 'Library', 'Company library', 1, '2020-01-01 09:00:00', NULL, 1),
    (16, 2, 1, NULL, 'Forum', 'Discussion forum', 1, '2020-01-01 09:00:00', NULL, 1),
    (17, 2, 1, NULL, 'Marketplace', 'Buy and sell', 1, '2020-01-01 09:00:00', NULL, 1),
    (23, 2, 1, NULL, 'Graphics', 'Graphic files', 1, '2020-01-01 09:00:00', NULL, 1),
    (27, 2, 1, NULL, 'Support desk', 'Support tickets', 1, '2020-01-01 09:00:00', NULL, 1),
    (29, 2, 1, NULL, 'Store', 'Company store', 1, '2020-01-01 09:00:00', NULL, 1),
    (30, 2, 1, NULL, 'Blogs', 'Company blogs', 1, '2020-01-01 09:00:00', NULL, 1),
    (31, 2, 1, NULL, 'Vendors', 'Vendor list', 1, '2020-01-01 09:00:00', NULL, 1),
    (32, 2, 1, 2000001, 'Documents', 'Shared documents', 1, '2020-01-01 09:00:00', NULL, 1);
INSERT INTO ApplicationType (AppTypeID, Link) VALUES (4, '../EmployeeDirectory/index.cfm'), (7, '../forms/index.cfm'), (8, '../JobPostings/index.cfm'),
    (9, '../EventsCalendar/index.cfm'), (10, '../Training/index.cfm'), (12, '../Library/index.cfm'), (16, '../Forum/index.cfm'),
    (17, '../Marketplace/index.cfm'), (23, '../GraphicApp/index.cfm'), (27, '../SupportDesk/index.cfm'), (29, '../CompanyStore/index.cfm'),
    (30, '../Blogs/index.cfm'), (31, '../Apps/index.cfm');
INSERT INTO Application (AppID, AppTypeID, AppFolder, FilesFolder, FileLinkTarget, Template, Disabled) VALUES
    (4, 4, 'EmployeeDirectory', 'files4', '_self', 0, 0), (7, 7, 'forms', 'files7', '_self', 0, 0), (8, 8, 'JobPostings', 'files8', '_self', 0, 0),
    (9, 9, 'EventsCalendar', 'files9', '_self', 0, 0), (10, 10, 'Training', 'files10', '_self', 0, 0), (12, 12, 'Library', 'files12', '_self', 0, 0),
    (16, 16, 'Forum', 'files16', '_self', 0, 0), (17, 17, 'Marketplace', 'files17', '_self', 0, 0), (23, 23, 'GraphicApp', 'files23', '_self', 0, 0),
    (27, 27, 'SupportDesk', 'files27', '_self', 0, 0), (29, 29, 'CompanyStore', 'files29', '_self', 0, 0), (30, 30, 'Blogs', 'files30', '_self', 0, 0),
    (31, 31, 'Apps', 'files31', '_blank', 0, 0), (32, 31, 'Apps', 'files32', '_blank', 0, 0);
INSERT INTO Page (PageID, ParentID, PageContent) VALUES (100, NULL, '<p>Hello staff</p>');

INSERT INTO Person (PersonID, FirstName, LastName, Email, CreatedDate) VALUES (1, 'Ada', 'Lovelace', 'ada@example.org', '2020-01-01 09:00:00');
INSERT INTO UserProfile (UserID, PersonID, Username, UserDisabled) VALUES (1, 1, 'ada', 0);
INSERT INTO EmployeeDepartment (DepartmentID, Department, Advertise) VALUES (1, 'Engineering', 'yes');
INSERT INTO EmployeeDivision (DivisionID, Division, DepartmentID, Advertise) VALUES (1, 'Analytics', 1, 'yes');
INSERT INTO Employee (EmployeeID, PersonID, DepartmentID, DivisionID, Title, EmployeeNumber, Location, PhoneNumber, ExtLocal, Fax, HomePhone, Cell, Pager, License, SkillSet, JobDesc, PersonalInfo, HTMLField)
    VALUES (1, 1, 1, 1, 'Engineer', 'E1', 'London', '555', '1', '', '', '', '', '', 'Mathematics', 'Designs analytical engines', '', '');
INSERT INTO FormCategories (CategoryID, Category, ParentID) VALUES (1, 'Human resources', 0);
INSERT INTO Form (FormID, UserID, FormTypeID, CategoryID, Title, OneLineDesc, FileName, Keywords, Link, CreatedDate, ModifiedDate, Deleted)
    VALUES (1, 1, 1, 1, 'Holiday request', 'Ask for holidays', NULL, 'leave', '', '2020-01-01 09:00:00', NULL, 0);
INSERT INTO JobPostingCategories (CategoryID, Category) VALUES (1, 'Engineering');
INSERT INTO JobPostings (ID, CategoryID, UserID, jobPostingNumber, company, division, department, hours, salary, comments, linkDesc, docDesc, Title, Qualifications, DateEntered, Post)
    VALUES (1, 1, 1, 'J1', 'Engines Ltd', 'Analytics', 'Engineering', 'Full time', '', '', '', '', 'Engine designer', 'Mathematics degree', '2020-01-01 09:00:00', 'yes');
INSERT INTO MarketplaceCategories (CategoryID, Category) VALUES (1, 'Sports');
INSERT INTO Marketplace (ID, CategoryID, UserID, Title, oneLineDesc, ItemDesc, Comments, DateEntered, Post) VALUES (1, 1, 1, 'Bicycle', 'Blue bicycle', 'A fine bicycle', '', '2020-01-01 09:00:00', 'yes');
INSERT INTO EventsCategories (CategoryID, Category) VALUES (1, 'Social');
INSERT INTO EventsSubCategories (SubCategoryID, CategoryID, SubCategory) VALUES (1, 1, 'Outdoor');
INSERT INTO Events (ID, UserID, Title, OneLineDesc, Description, DocDesc, FileName, DateEntered, CategoryID, SubCategoryID, Post)
    VALUES (1, 1, 'Picnic', 'Summer picnic', 'Picnic in the park', '', NULL, '2020-01-01 09:00:00', 1, 1, 'yes');
INSERT INTO TrainingCategories (CategoryID, Category) VALUES (1, 'Safety');
INSERT INTO TrainingCalendar (ID, CategoryID, UserID, Title, Description, Location, Instructor, LinkDesc, DocDesc, FileName, Comments, RegistrantComments, TextFieldOne, TextFieldTwo, TextFieldThree, TextFieldFour, TextFieldFive, DateEntered, Post)
    VALUES (1, 1, 1, 'First aid', 'First aid course', 'Room 1', 'Florence', '', '', NULL, '', '', '', '', '', '', '', '2020-01-01 09:00:00', 'yes');
INSERT INTO LibraryCategories (CategoryID, Category) VALUES (1, 'Books');
INSERT INTO Library (ID, UserID, Title, Location, Description, Auth_FirstName, Auth_LastName, Catalogue_Num, Reference_Num, Library_Num, Post, DateEntered)
    VALUES (1, 1, 'Engine notes', 'Shelf 2', 'Notes on the analytical engine', 'Ada', 'Lovelace', 'C1', 'R1', 'L1', 'yes', '2020-01-01 09:00:00');
INSERT INTO ForumCategories (CategoryID, Category) VALUES (1, 'General');
INSERT INTO Forum (ID, UserID, CategoryID, ThreadTitle, Thread, DocDesc, FileName, DateEntered, DateRevised, Post) VALUES (1, 1, 1, 'Parking', 'Where to park bicycles', '', NULL, '2020-01-01 09:00:00', NULL, 'yes');
INSERT INTO GraphicAppCategories (CategoryID, Category, ParentID) VALUES (1, 'Logos', 0);
INSERT INTO GraphicApp (ID, UserID, CategoryID, Title, OneLineDesc, Author, CopyrightNotice, Instructions, Caption, DateEntered, Post)
    VALUES (1, 1, 1, 'Company logo', 'The logo', 'Ada', '', 'Use on slides', 'Logo', '2020-01-01 09:00:00', 'yes');
INSERT INTO SDForms (FormID, UserID, FormTitle, FormDescription, CreatedDate, DateUpdate, Publish) VALUES (1, 1, 'Printer request', 'Ask for a printer', '2020-01-01 09:00:00', NULL, 'yes');
INSERT INTO CompanyStoreCategories (CategoryID, Category) VALUES (1, 'Kitchen');
INSERT INTO CompanyStoreSubCategories (SubcategoryID, CategoryID, Subcategory) VALUES (1, 1, 'Cups');
INSERT INTO CompanyStore (Id, UserID, CategoryID, SubcategoryID, productNumber, ProductName, Description, OneLineDesc, Manufacturer, Brand, Supplier, Warranty, Location, DeliveryInstructions, AdministrationNotes, FileDesc, FileName, UpdatedOn, DateEntered, Post, DeletionFlag)
    VALUES (1, 1, 1, 1, 'P1', 'Coffee mug', 'A mug for coffee', 'Mug', 'Potter', 'Brand', 'Supplier', '', 'Store', '', '', '', NULL, NULL, '2020-01-01 09:00:00', 'yes', 0);
INSERT INTO Blogs (BlogID, Title, Description, Display) VALUES (1, 'News', 'Company news', 1);
INSERT INTO BlogPosts (PostID, BlogID, UserID, PostTitle, PostBody, Created, Published, Pending) VALUES (1, 1, 1, 'Launch day', 'We launched the engine', '2020-01-01 09:00:00', '2020-01-01 09:00:00', 0);
INSERT INTO AppBuilderCategories (CategoryID, Category, ParentID) VALUES (1, 'Suppliers', 0);
INSERT INTO AppbuilderData (ID, Title, OneLineDesc, CategoryID, FileUploadID, UserID, DateEntered, DateModified, ArchiveDate, Post) VALUES (1, 'Brass gears', 'Gear supplier', 1, NULL, 1, '2020-01-01 09:00:00', NULL, NULL, 'yes');
INSERT INTO TagID (ID, MenuID, TagID, CategoryID, ItemID) VALUES (1, 16, 5, 1, 1);
