/*
 * Builds a new project folder by unpacking zip templates from a base template folder, replacing
 * placeholder tokens in entry paths and in the text of known file types, and records profiles in
 * the YAML .weproj file. CreateNewProject runs the steps in a fixed order: Base.zip into the
 * project folder, Content.zip into a Content subfolder, optional extra package zips, then a
 * profile entry plus the template zip for each template, and last a feed update through the
 * version service. Profiles from multi-profile templates get names built by the one shared
 * encoder, and listing or removing profiles decodes those names back into a group name. Each read
 * of the .weproj skips an optional leading type header line and each rewrite writes it back first,
 * so the file round-trips through the plain SharpYaml serializer.
 */
using Evergine.Project.Models;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using SharpYaml.Serialization;

namespace Evergine.Project
{
    public class ConverterService
    {
        // Path service handling names with encoded chars
        private const string SolutionTemplateName = "{0}.{1}.sln";
        /// <summary>
        /// Project name then profile name, e.g. project "Demo" and profile "Web" give the folder
        /// "Demo.Web" and, with the solution template, "Demo.Web.sln"; RemoveProfile builds the
        /// same two names to find what to delete.
        /// </summary>
        private const string ProjectFolderTemplateName = "{0}.{1}";

        // Template names
        private const string ProjectTemplatePath = "{0}_{1}.zip";
        /// <summary>
        /// Its file name without extension, "Content", is both the content subfolder name and the
        /// ResourcesPath given to a fallback project model.
        /// </summary>
        private const string ResourcesTemplatePath = "Content.zip";
        /// <summary>
        /// Unpacked straight into the project folder with an empty profile name.
        /// </summary>
        private const string ShareTemplatePath = "Base.zip";

        // Dynamic format
        private const string PathSafeProjectNameFormat = "XXsafeprojectnameXX";
        /// <summary>
        /// Path tokens are replaced by HandlePathName in zip entry paths only; neither project
        /// token is contained in the other, so the order of replacement does not change the result.
        /// </summary>
        private const string PathSafeProjectNameLowerCaseFormat = "XXsafeprojectnamelowercaseXX";
        private const string PathSafeProfileNameFormat = "XXsafeprofilenameXX";
        /// <summary>
        /// The $-delimited tokens are replaced only inside the text of entries whose extension is
        /// in HandledExtensions.
        /// </summary>
        private const string SafeProjectNameFormat = "$safeprojectname$";
        private const string SafeProjectNameLowerCaseFormat = "$safeprojectnamelowercase$";
        private const string SafeProfileNameFormat = "$safeprofilename$";
        /// <summary>
        /// Each occurrence gets its own new GUID.
        /// </summary>
        private const string RandomFormat = "$random$";
        /// <summary>
        /// Replaced by the version string passed down from CreateNewProject.
        /// </summary>
        private const string VersionFormat = "$version$";
        /// <summary>
        /// Replaced by the user name held in currentUser.
        /// </summary>
        private const string UserFormat = "$user$";

        /// <summary>
        /// Only entries with these extensions, compared lower-cased, are read as text and get token
        /// replacement; any other entry, such as an image, is copied byte for byte.
        /// </summary>
        private static readonly string[] HandledExtensions = new[] { ".sln", ".csproj", ".wapproj", ".md", ".cs", ".shproj", ".projitems", ".xaml", ".appxmanifest", ".weproj", ".config", ".xml", ".plist", ".json", ".html", ".js", ".ts", ".wescene", ".wesc", ".wedir", ".wefx", ".wemt", ".werl", ".wesp", ".wetx", ".cshtml" };

        /// <summary>
        /// Read once when the type is initialized, so every file generated in this process gets
        /// that same user name.
        /// </summary>
        private static string currentUser = Environment.UserName;

        private readonly EvergineVersionService versionService;
        /// <summary>
        /// Used only to fill in each profile's solution path when profiles are listed.
        /// </summary>
        private readonly ProjectsService projectsService;

        // Represent cross platform profile, used to generate multi platform projects
        private readonly Evergine.Project.Utils.MultiProfileNameEncoder multiProfileNameEncoder;

        public ConverterService(EvergineVersionService versionService, ProjectsService projectsService)
        {
            this.versionService = versionService;
            this.projectsService = projectsService;
            // One encoder instance serves encoding in AddProfilesFromTemplate and decoding in
            // ListProjectProfiles and RemoveProfile, and is exposed through the property below.
            this.multiProfileNameEncoder = new Utils.MultiProfileNameEncoder();
        }

        public Utils.MultiProfileNameEncoder MultiProfileNameEncoder => this.multiProfileNameEncoder;

        /// <summary>
        /// Returns the path of the .weproj inside directory/name; that file is written by
        /// AddProfilesToWeproj for each template that has profiles, or may come from one of the
        /// unpacked zips.
        /// </summary>
        public async Task<string> CreateNewProject(
            string directory,
            string name,
            string version,
            IEnumerable<ProjectTemplate> templates,
            string baseTemplatePath,
            params string[] additionalPackages)
        {
            // PathCombine turns backslashes into slashes, e.g. "C:\Work" and "Demo" give
            // "C:/Work/Demo".
            string path = PathCombine(directory, name);
            // Later zips overwrite files of the same path from earlier ones, since text entries
            // are written with WriteAllText and others with File.Create.
            this.CreateSharedProject(path, name, version, baseTemplatePath);
            this.CreateContentFolder(path, name, version, baseTemplatePath);
            this.CopyAdditionalPackages(path, name, version, baseTemplatePath, additionalPackages);

            string weproj = PathCombine(path, $"{name}.weproj");
            foreach (var template in templates)
            {
                // A multi-profile template's own name becomes the group name; a single-profile
                // template takes the name of its first profile, and First throws on an empty
                // profile list.
                var profileName = template.IsMultiProfile ? template.Name : template.Profiles.First().Name;
                this.AddProfilesFromTemplate(path, name, version, template, profileName, baseTemplatePath);
            }

            // Awaited last, after every template has been unpacked and recorded.
            await this.versionService.UpdateFeeds(version, path);

            return weproj;
        }

        internal void CreateSharedProject(string path, string name, string version, string baseTemplatePath)
        {
            // An empty profile name turns both profile tokens into empty text in paths and file
            // contents.
            this.DirectoryCopy(
                Path.Combine(baseTemplatePath, ShareTemplatePath),
                path,
                name,
                string.Empty,
                version);
        }

        internal void CreateContentFolder(string path, string name, string version, string baseTemplatePath)
        {
            var projectFolder = new DirectoryInfo(path);
            // "Content.zip" gives "Content"; CreateSubdirectory returns the existing folder if it
            // is already there.
            var contentFolderPath = Path.GetFileNameWithoutExtension(ResourcesTemplatePath);
            var contentFolder = projectFolder.CreateSubdirectory(contentFolderPath);

            this.DirectoryCopy(
                Path.Combine(baseTemplatePath, ResourcesTemplatePath),
                contentFolder.FullName,
                name,
                string.Empty,
                version);
        }

        internal void CopyAdditionalPackages(string path, string name, string version, string baseTemplatePath, string[] additionalPackages)
        {
            // Null means no packages; an empty array also copies nothing.
            if (additionalPackages == null)
            {
                return;
            }

            // Build from regular projects
            foreach (var addPackage in additionalPackages)
            {
                // Names without a matching <name>.zip in the template folder are skipped without
                // error.
                if (this.ExistsProjectPackage(addPackage, baseTemplatePath))
                {
                    this.DirectoryCopy(
                        Path.Combine(baseTemplatePath, addPackage + ".zip"),
                        path,
                        name,
                        string.Empty,
                        version);
                }
            }
        }

        /// <summary>
        /// Returns an empty list when the file is missing; otherwise each profile gets its solution
        /// path, and profiles with multi-profile names also get GroupName from the decoded name.
        /// </summary>
        public List<ProjectProfile> ListProjectProfiles(string weprojPath)
        {
            List<ProjectProfile> list;
            if (File.Exists(weprojPath))
            {
                using (FileStream originalFile = File.OpenRead(weprojPath))
                {
                    // Moves past the type header when present, so the serializer starts at the
                    // YAML body.
                    this.SkipTypeHeader(originalFile);

                    SharpYaml.Serialization.Serializer serializer = new SharpYaml.Serialization.Serializer();

                    var projectModel = serializer.Deserialize(originalFile, typeof(ProjectModel), null) as ProjectModel;

                    projectModel.Profiles.ForEach((profile) =>
                    {
                        profile.SolutionFilePath = this.projectsService.GetSolutionFilePath(weprojPath, profile);
                        // Only the group part of the decoded name is kept; this call passes true
                        // to Decode, where RemoveProfile passes false.
                        if (this.multiProfileNameEncoder.IsMultiProfileName(profile.Name))
                        {
                            // We are displaying name only without platform (multiplatform project)
                            (string encodedGroupName, string encodedPlatformName) = this.multiProfileNameEncoder.Decode(profile.Name, true);

                            profile.GroupName = encodedGroupName;
                        }
                    });

                    list = projectModel.Profiles;
                }
            }
            else
            {
                return new List<ProjectProfile>();
            }
            return list;
        }

        public bool ExistsProjectPackage(string packageName, string baseTemplatePath)
        {
            // False for a null package or folder; otherwise checks for packageName plus ".zip",
            // e.g. "Extras" gives "<base>/Extras.zip".
            return packageName != null && baseTemplatePath != null && File.Exists(Path.Combine(baseTemplatePath, packageName + ".zip"));
        }

        /// <summary>
        /// Appends profiles to the .weproj and then unpacks the template zip; a single-profile
        /// template yields one profile renamed to desiredProfileName, or to the template name when
        /// that is null, and a multi-profile template yields one profile per template profile.
        /// </summary>
        public void AddProfilesFromTemplate(string projectFolder, string projectName, string version, ProjectTemplate template, string desiredProfileName, string baseTemplatePath)
        {
            // Only empty project, so we assume everything is added
            if (template.Profiles?.Any() == false)
            {
                return;
            }

            string weproj = PathCombine(projectFolder, $"{projectName}.weproj");

            // If all platforms were selected, we have just one project (non android, non ios...)
            string destProfileName = desiredProfileName ?? template.Name;

            List<ProjectProfile> profiles;
            if (!template.IsMultiProfile)
            {
                profiles = new List<ProjectProfile>();
                profiles.Add(template.Profiles.First().CreateNew(destProfileName));
            }
            else
            {
                // We copy the files and create the profile into the weraproj...
                profiles = template.Profiles.Select((profile) =>
                  {
                      // Each profile's name is built from the shared destination name and its own
                      // name, so RemoveProfile can later decode the group and remove the whole set
                      // together.
                      var encodedProfileName = this.multiProfileNameEncoder.Encode(destProfileName, profile.Name);
                      return profile.CreateNew(encodedProfileName);
                  }).ToList();
            }

            // Profiles are recorded before the zip is opened, so a missing template zip throws
            // FileNotFoundException after the .weproj has already been rewritten.
            this.AddProfilesToWeproj(weproj, profiles);
            // Unpacked with destProfileName, so a multi-profile template uses the group name, not
            // the encoded names, in its paths and file text.
            this.CopyTemplateFiles(projectFolder, projectName, version, template, destProfileName, baseTemplatePath);
        }

        internal void AddProfilesToWeproj(string weprojFilePath, List<ProjectProfile> profiles)
        {
            SharpYaml.Serialization.Serializer serializer = new SharpYaml.Serialization.Serializer();
            // Properties equal to their default values are left out of the written YAML.
            serializer.Settings.EmitDefaultValues = false;

            // Fallback model used when the file is missing, cannot be read, or deserializes to
            // null.
            var projectModel = new ProjectModel
            {
                ResourcesPath = Path.GetFileNameWithoutExtension(ResourcesTemplatePath),
            };

            bool hasTypeHeader = false;
            if (File.Exists(weprojFilePath))
            {
                using (FileStream originalFile = File.OpenRead(weprojFilePath))
                {
                    try
                    {
                        // If the header was consumed before deserialization fails, hasTypeHeader
                        // stays true and the rewritten file still starts with the header.
                        hasTypeHeader = this.SkipTypeHeader(originalFile);
                        var existingProject = serializer.Deserialize(originalFile, typeof(ProjectModel), null) as ProjectModel;
                        if (existingProject != null)
                        {
                            projectModel = existingProject;
                        }
                    }
                    catch
                    {
                        // Any failure is only logged; the fallback model then replaces the whole
                        // file, dropping the profiles it held.
                        System.Diagnostics.Trace.TraceInformation("The project file " + weprojFilePath + " can not be deserialized. A new project file will be created.");
                    }
                }
            }

            // No duplicate check, so adding a name that is already present gives two entries.
            foreach (var p in profiles)
            {
                projectModel.Profiles.Add(p);
            }

            // File.Create truncates; the header goes in first so the output starts the same way
            // the input did.
            using (FileStream outputFile = File.Create(weprojFilePath))
            {
                if (hasTypeHeader)
                {
                    this.RestoreTypeHeader(outputFile);
                }

                serializer.Serialize(outputFile, projectModel, typeof(ProjectModel), null);
            }
        }

        public bool ExistsTemplate(ProjectTemplate template, string baseTemplatePath)
        {
            // Checks the same zip path that CopyTemplateFiles will open.
            return File.Exists(this.GetTemplateFolderPath(template, baseTemplatePath));
        }

        /// <summary>
        /// Builds a zip file path from the base folder, e.g. Platform "Web" and LauncherType
        /// "Default" give "&lt;base&gt;/Web_Default.zip", and a multi-profile template named
        /// "Multi" gives "&lt;base&gt;/Multi_Default.zip".
        /// </summary>
        private string GetTemplateFolderPath(ProjectTemplate template, string baseTemplatePath)
        {
            // In general template has just one profile, but it is not true for multiplatform and uwp
            ProjectProfile profile = !template.IsMultiProfile
                ? template.Profiles.First()
                : new ProjectProfile
                {
                    // Here we build a virtual profile to represent a plain native project
                    Name = template.Name,
                    Platform = "Undefined",
                    LauncherType = "Default",
                };

            // Template must have 1 profile for Desktop/UWP/IOS/Android/etc and N profiles for multiplatform
            return string
                .Format(
                    Path.Combine(baseTemplatePath, ProjectTemplatePath),
                    profile.Platform == "Undefined" ? profile.Name : profile.Platform,
                    profile.LauncherType);
        }

        private void CopyTemplateFiles(string path, string name, string version, ProjectTemplate template, string desiredName, string baseTemplatePath)
        {
            string templatePath = this.GetTemplateFolderPath(template, baseTemplatePath);

            this.DirectoryCopy(templatePath, path, name, desiredName, version);
        }

        /// <summary>
        /// Deletes the profile's solution file and project folder and drops its entries from the
        /// .weproj; for a multi-profile name the decoded group name picks the files and every
        /// profile in that group is removed, e.g. project "Demo" and profile "Web" delete
        /// Demo.Web.sln and the Demo.Web folder.
        /// </summary>
        public void RemoveProfile(string folderPath, string projectName, string profileName)
        {
            // Returns before anything is deleted.
            if (string.IsNullOrWhiteSpace(profileName))
            {
                return;
            }

            bool targetProfileIsMultiProfile = this.multiProfileNameEncoder.IsMultiProfileName(profileName);
            // Item1 of the decoded pair is the group part.
            string templateGroupName = targetProfileIsMultiProfile ? this.multiProfileNameEncoder.Decode(profileName, false).Item1 : null;

            // If is multiplatform we remove all profiles with same group name
            if (targetProfileIsMultiProfile)
            {
                // Not used?
                this.multiProfileNameEncoder.GetEncodedProfileGroupName(templateGroupName);
            }

            // The group name for a multi-profile name, otherwise the name unchanged.
            string finalProfileName = targetProfileIsMultiProfile ? templateGroupName : profileName;
            string sln = this.PathCombine(folderPath, string.Format(SolutionTemplateName, projectName, finalProfileName));
            if (File.Exists(sln))
            {
                File.Delete(sln);
            }

            string csprojFolder = this.PathCombine(folderPath, string.Format(ProjectFolderTemplateName, projectName, finalProfileName));
            if (Directory.Exists(csprojFolder))
            {
                // Recursive, so the folder goes with all its contents.
                Directory.Delete(csprojFolder, true);
            }

            string weproj = this.PathCombine(folderPath, $"{projectName}.weproj");
            // With no .weproj only the file and folder deletions take effect.
            if (File.Exists(weproj))
            {
                bool hasTypeHeader = false;
                ProjectModel projectModel;
                SharpYaml.Serialization.Serializer serializer = new SharpYaml.Serialization.Serializer();

                // The read stream is closed before File.Create reopens the same path for writing.
                using (FileStream originalFile = File.OpenRead(weproj))
                {
                    hasTypeHeader = this.SkipTypeHeader(originalFile);
                    projectModel = serializer.Deserialize(originalFile, typeof(ProjectModel), null) as ProjectModel;
                }

                // GroupName is recomputed from each stored name so the group match below depends
                // only on the names.
                projectModel.Profiles.ForEach((profile) =>
                {
                    if (this.multiProfileNameEncoder.IsMultiProfileName(profile.Name))
                    {
                        (string encodedGroupName, string encodedPlatformName) = this.multiProfileNameEncoder.Decode(profile.Name, false);
                        profile.GroupName = encodedGroupName;
                    }
                });

                // Removes each profile in the target group plus any whose name equals profileName
                // exactly, case-sensitive.
                projectModel.Profiles.RemoveAll(existingProfile =>
                    (targetProfileIsMultiProfile && existingProfile.GroupName == templateGroupName) || // Remove multiprofile project
                    existingProfile.Name == profileName); // Simple profile

                using (FileStream outputFile = File.Create(weproj))
                {
                    if (hasTypeHeader)
                    {
                        // Written before the YAML body so the header stays the first line.
                        this.RestoreTypeHeader(outputFile);
                    }

                    serializer.Serialize(outputFile, projectModel, typeof(ProjectModel), null);
                }
            }
        }

        // https://msdn.microsoft.com/en-us/library/bb762914(v=vs.110).aspx
        private void DirectoryCopy(
            string sourceTemplateFile,
            string destDirName,
            string projectName,
            string profileName,
            string waveVersion)
        {
            // Throws before anything is written.
            if (!File.Exists(sourceTemplateFile))
            {
                throw new FileNotFoundException("Source template file does not exist or could not be found: " + sourceTemplateFile);
            }

            using (ZipArchive zip = ZipFile.OpenRead(sourceTemplateFile))
            {
                // Get the files in the directory and copy them to the new location.
                foreach (ZipArchiveEntry entry in zip.Entries)
                {
                    // Tokens are replaced after combining, e.g. entry
                    // "XXsafeprojectnameXX.XXsafeprofilenameXX/Program.cs" with project "Demo" and
                    // profile "Web" gives "<dest>/Demo.Web/Program.cs".
                    string destFilePath = this.HandlePathName(Path.Combine(destDirName, entry.FullName), projectName, profileName);
                    // Runs for every entry, including folder entries (empty Name) and entries
                    // named delete_me, which are not written below; so their folder is still
                    // created, which is how empty folders in the zip appear on disk.
                    string rootFolderPath = Path.GetDirectoryName(destFilePath);
                    if (!Directory.Exists(rootFolderPath))
                    {
                        Directory.CreateDirectory(rootFolderPath);
                    }

                    // The Entry is folder?
                    if (!string.IsNullOrEmpty(entry.Name) && entry.Name != "delete_me")
                    {
                        string fileExtension = Path.GetExtension(destFilePath);
                        using (Stream entryStream = entry.Open())
                        {
                            // The destination extension is lower-cased first, so ".CS" counts as
                            // ".cs".
                            if (HandledExtensions.Contains(fileExtension.ToLowerInvariant()))
                            {
                                using (StreamReader sr = new StreamReader(entryStream))
                                {
                                    // The whole entry is read into memory before tokens are
                                    // replaced.
                                    string entryContent = sr.ReadToEnd();
                                    this.HandleFile(destFilePath, entryContent, projectName, profileName, waveVersion);
                                }
                            }
                            else
                            {
                                // Create truncates, so writing over a longer existing file
                                // leaves none of its old bytes in place.
                                using (FileStream fs = File.Create(destFilePath))
                                {
                                    entryStream.CopyTo(fs);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Replaces the fixed tokens in one pass each, then every $random$, and writes the result
        /// over any existing file.
        /// </summary>
        private void HandleFile(string targetFilePath, string entryContent, string projectName, string profileName, string waveVersion)
        {
            var fileText = new StringBuilder(entryContent);
            // A replacement value that itself holds a later token is replaced too, e.g. a project
            // name containing "$user$" ends up with the user name in it.
            var outputText = fileText
                .Replace(SafeProjectNameFormat, projectName)
                .Replace(SafeProjectNameLowerCaseFormat, projectName.ToLowerInvariant())
                .Replace(SafeProfileNameFormat, profileName)
                .Replace(VersionFormat, waveVersion)
                .Replace(UserFormat, currentUser)
                .ToString();

            // Searches from the start each time; an inserted GUID holds no "$", so each pass
            // removes exactly one token, e.g. two occurrences give two different 36-character
            // GUIDs.
            int index = outputText.IndexOf(RandomFormat);
            while (index >= 0)
            {
                outputText = outputText.Remove(index, RandomFormat.Length);
                outputText = outputText.Insert(index, Guid.NewGuid().ToString());
                index = outputText.IndexOf(RandomFormat);
            }

            File.WriteAllText(targetFilePath, outputText);
        }

        /// <summary>
        /// A null name skips its tokens, while an empty name removes them, e.g.
        /// "XXsafeprofilenameXX" with "" becomes nothing.
        /// </summary>
        private string HandlePathName(string destDirName, string projectName = null, string profileName = null)
        {
            // Replace to project name
            var outputText = destDirName;

            if (projectName != null)
            {
                outputText = outputText
                    .Replace(PathSafeProjectNameFormat, projectName)
                    .Replace(PathSafeProjectNameLowerCaseFormat, projectName.ToLowerInvariant());
            }

            if (profileName != null)
            {
                outputText = outputText.Replace(PathSafeProfileNameFormat, profileName);
            }

            return outputText;
        }

        // This method avoid a problem of Combine for UNIX like paths
        private string PathCombine(string path1, string path2)
        {
            // e.g. "C:\Work" and "Demo" give "C:/Work/Demo".
            return Path.Combine(path1, path2).Replace('\\', '/');
        }

        /// <summary>
        /// Returns true and leaves the position just past the header when the first bytes match it
        /// exactly; otherwise rewinds to the starting position when the stream can seek and returns
        /// false.
        /// </summary>
        private bool SkipTypeHeader(FileStream stream)
        {
            int? positionConstant = stream.CanSeek ? (int?)stream.Position : null;

            // Ends with this platform's line break, so a header written with a different line
            // ending does not match.
            string typeHeader = "!Evergine.Common.ProjectModel,Evergine.Common" + Environment.NewLine;
            byte[] typeHeaderBytes = new byte[Encoding.UTF8.GetBytes(typeHeader).Length];
            // A single Read may return fewer bytes than asked; that case is treated as no header.
            int readBytes = stream.Read(typeHeaderBytes, 0, typeHeaderBytes.Length);

            if (readBytes == typeHeaderBytes.Length && Encoding.UTF8.GetString(typeHeaderBytes) == typeHeader)
            {
                return true;
            }
            else
            {
                // reset the file stream
                if (positionConstant.HasValue)
                {
                    stream.Position = positionConstant.Value;
                }

                return false;
            }
        }

        /// <summary>
        /// Writes the same bytes SkipTypeHeader expects, with no byte order mark, at the current
        /// position, so it must be called before the YAML is serialized.
        /// </summary>
        private void RestoreTypeHeader(FileStream stream)
        {
            string typeHeader = "!Evergine.Common.ProjectModel,Evergine.Common" + Environment.NewLine;
            byte[] typeHeaderBytes = Encoding.UTF8.GetBytes(typeHeader);
            stream.Write(typeHeaderBytes, 0, typeHeaderBytes.Length);
        }
    }
}
