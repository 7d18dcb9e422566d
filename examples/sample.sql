-- A site with a page and a blog application holding a few posts.
INSERT INTO AssetType (AssetTypeID, Title) VALUES (1, 'Site'), (2, 'Application'), (3, 'Page');
INSERT INTO Site (SiteID, homeFlag) VALUES (1, 1);
INSERT INTO Asset (AssetID, AssetTypeID, ParentSiteID, Title, Description, SiteSearch, CreatedDate, CreatedByID) VALUES
    (1, 1, 0, 'Intranet', 'The company intranet', 1, '2024-01-08 09:00:00', 1),
    (100, 3, 1, 'Welcome', 'Welcome to the company intranet', 1, '2024-01-08 09:00:00', 1),
    (30, 2, 1, 'Blogs', 'Company blogs', 1, '2024-01-08 09:00:00', 1);
INSERT INTO Page (PageID, ParentID, PageContent) VALUES (100, NULL, 'News, events and people of the company');
INSERT INTO ApplicationType (AppTypeID, Link) VALUES (30, '../Blogs/index.cfm');
INSERT INTO Application (AppID, AppTypeID, AppFolder, FilesFolder, FileLinkTarget, Template, Disabled) VALUES (30, 30, 'Blogs', 'files30', '_self', 0, 0);
INSERT INTO Blogs (BlogID, Title, Description, Display) VALUES (1, 'News', 'Company news', 1);
INSERT INTO BlogPosts (PostID, BlogID, UserID, PostTitle, PostBody, Created, Published, Pending) VALUES
    (1, 1, 1, 'New office opens', 'The new office opens on Monday', '2024-03-01 09:00:00', '2024-03-01 09:00:00', 0),
    (2, 1, 1, 'Summer picnic', 'The summer picnic is in the park this year', '2024-06-01 09:00:00', '2024-06-01 09:00:00', 0),
    (3, 1, 1, 'Office recycling', 'Paper and cans go in the new office bins', '2024-09-01 09:00:00', '2024-09-01 09:00:00', 0);
