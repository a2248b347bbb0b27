/*
 * Implements an admin file browser as a Blazor component that renders a folder tree beside the
 * files of the selected folder. Rendering is done by hand in BuildRenderTree. Toolbar buttons,
 * tree dropdowns and per-file dropdowns call the protected handlers. Each handler confirms or asks
 * for input through the modal service, changes the disk, refreshes the affected ManagedDir and
 * requests a re-render. The selected folder is saved into FileManagerState, and the first state
 * notification after parameters are set walks that saved path to restore the selection and the
 * expanded tree nodes. Paths built from user-entered names go through combineInRoot so they stay
 * under the root folder.
 */
using Blazorise;
using Blazorise.TreeView;
using Elvavex.BlazorAdmin.Components.Shared;
using Elvavex.Web;
using Elvavex.Web.Components;
using Elvavex.Web.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Elvavex.BlazorAdmin.Components.Admin
{
	public class FileManager : StateComponent<FileManagerState>
	{
		/// <summary>
		/// Nodes the TreeView shows as expanded. The restore in StateHasChanged appends to this
		/// list, and ExpandedNodesChanged replaces it with the list the tree reports.
		/// </summary>
		protected IList<ManagedDir> expandedDirs = new List<ManagedDir>();

		/// <summary>
		/// Set to false on every parameter update, so the next StateHasChanged call rebuilds
		/// currentDir from the saved path; later calls leave the selection alone.
		/// </summary>
		private bool stateLoaded = false;
		/// <summary>
		/// The progress dialog of the running bulk delete or zip build, used between Init and
		/// Finish inside one confirm callback.
		/// </summary>
		private IProgressControl? progress;
		/// <summary>
		/// Opens the upload picker. It is filled in by the upload component's OnInit callback and
		/// called by the upload icon's click handler.
		/// </summary>
		private Func<Task>? openUpload;

		/// <summary>
		/// Set in SetParametersAsync before any render, so handlers and BuildRenderTree read it
		/// without a null check.
		/// </summary>
		protected ManagedDir rootDir = null!;
		protected ManagedDir? currentDir { get; set; }

		[Parameter]
		public string? RootLocation { get; set; }

		[Parameter]
		public Func<string, Task>? OnFileDblclick { get; set; }

		[Parameter]
		public string? EditorId { get; set; }

		[Inject]
		protected IModalService modalService { get; set; } = null!;

		[Inject]
		protected IJSRuntime jsRuntime { get; set; } = null!;

		/// <summary>
		/// Lets the base apply the incoming parameters first, then resolves the root folder. An
		/// absolute RootLocation is used as is, and any other value is mapped through
		/// MapVirtualPath; an unset value falls back to "Media". The folder is created if missing.
		/// Both rootDir and currentDir are reset to a new root node, which drops earlier selection
		/// until the saved state is applied again.
		/// </summary>
		public override async Task SetParametersAsync(ParameterView parameters)
		{
			await base.SetParametersAsync(parameters);

			stateLoaded = false;

			if ((RootLocation ??= "Media") is not null)
			{
				var root = new DirectoryInfo(Path.IsPathRooted(RootLocation) ? RootLocation : Environment.Current.MapVirtualPath(RootLocation));
				if (!root.Exists) root.Create();

				rootDir = currentDir = new ManagedDir(null, root);
			}
		}

		/// <summary>
		/// Restores the saved folder by cutting the root prefix off the saved path and following
		/// one child name per segment. Example: root "/srv/Media" and saved "/srv/Media/a/b" give
		/// ["a","b"], so the root and "a" are added to expandedDirs and currentDir ends at "b". If
		/// a segment no longer exists, the selection falls back to the root, but the nodes already
		/// added stay expanded.
		/// </summary>
		protected override Task StateHasChanged(FileManagerState arg, string? key = null)
		{
			if (!stateLoaded && !string.IsNullOrEmpty(arg.CurrentDir))
			{
				var paths = arg.CurrentDir.Substring(rootDir.Path.Length).Split(Path.DirectorySeparatorChar, StringSplitOptions.RemoveEmptyEntries);

				currentDir = rootDir;
				for (int i = 0; i < paths.Length; i++)
				{
					expandedDirs.Add(currentDir);
					currentDir = currentDir.Dirs.FirstOrDefault(it => it.Name == paths[i]);
					if (currentDir == null)
					{
						currentDir = rootDir;
						break;
					}
				}
			}
			stateLoaded = true;

			return base.StateHasChanged(arg, key);
		}

		/// <summary>
		/// Called by the tree's SelectedNodeChanged. It saves the folder's full path into State so
		/// a later load can find it again, then hands off to ChangeState.
		/// </summary>
		protected Task changeCurrent(ManagedDir dir)
		{
			currentDir = dir;
			State.CurrentDir = dir.Path;
			return ChangeState();
		}

		/// <summary>
		/// Asks for a name and creates the subfolder in the given folder. A failure is shown in a
		/// modal, and the folder is refreshed and re-rendered either way. The name goes straight to
		/// CreateSubdirectory and does not pass through combineInRoot.
		/// </summary>
		protected Task createDirectory(ManagedDir dir)
		{
			return modalService.ShowInputAsync<string>(
				"Nová složka",
				"Zadejte název nové složky. Doporučujeme bez diakritiky a speciálních znaků.",
				async (r, s) =>
				{
					if (r == ModalButtonType.OK)
					{
						try
						{
							new DirectoryInfo(dir.Path).CreateSubdirectory(s);
						}
						catch (Exception ex)
						{
							await modalService.ShowExceptionAsync(ex, $"Nebylo možné vytvořit složku ({ex.Message})", true);
						}
						dir.Refresh();
						await InvokeAsync(StateHasChanged);
					}
				});
		}

		/// <summary>
		/// Folders are ignored. For files the host callback receives the public URL from getUrl,
		/// not the disk path.
		/// </summary>
		protected async Task dblclick(IManaged managed)
		{
			if (managed is ManagedFile && OnFileDblclick != null)
				await OnFileDblclick(getUrl(managed));
		}

		/// <summary>
		/// Picks a DirectoryInfo or a FileInfo by node kind so a single confirm-and-delete path
		/// serves both. The dialog only appears if the item still exists on disk. After a delete
		/// attempt, the parent node is refreshed so the listing drops the item.
		/// </summary>
		protected async Task delete(IManaged managed)
		{
			string name = "";
			FileSystemInfo fsi = null!;

			if (managed is ManagedDir dir)
			{
				name = "složku";
				fsi = new DirectoryInfo(dir.Path);
			}
			else if (managed is ManagedFile file)
			{
				name = "soubor";
				fsi = new FileInfo(file.Path);
			}

			if (fsi.Exists)
			{
				await modalService.ShowConfirmAsync(
					"Smazat " + name,
					$"Opravdu chcete smazat {name} '{fsi.Name}'?",
					async (r) =>
					{
						if (r == ModalButtonType.Yes)
						{
							try
							{
								fsi.Delete();
							}
							catch (Exception ex)
							{
								await modalService.ShowExceptionAsync(ex, $"Nebylo možné smazat {name}. ({ex.Message})", true);
							}

							managed.ParentDir?.Refresh();
							await InvokeAsync(StateHasChanged);
						}

						return true;
					});
			}
		}

		/// <summary>
		/// Deletes either the checked files of the folder or every file found in it on disk, behind
		/// one confirmation and a progress dialog. The try encloses the whole loop, so the first
		/// failure stops the remaining deletions and shows that error. The finally block still
		/// closes the progress modal and refreshes the folder.
		/// </summary>
		protected async Task deleteFiles(ManagedDir dir, bool selectedOnly = false)
		{
			var di = new DirectoryInfo(dir.Path);
			await modalService.ShowConfirmAsync(
				"Smazat soubory",
				$"Opravdu chcete smazat {(selectedOnly ? "vybrané" : "všechny")} soubory ve složce '{di.Name}'?",
				async r =>
				{
					if (r == ModalButtonType.Yes)
					{
						var files = selectedOnly ? dir.Files.Where(it => it.Selected).Select(it => new FileInfo(it.Path)).ToArray() : di.GetFiles();

						progress = (await modalService.ShowProgressAsync("Mazání souborů"));
						await progress.Init(files.Length, 100);

						try
						{
							try
							{
								foreach (var f in files)
								{
									f.Delete();
									await progress.IncrementMain(1);
								}
							}
							catch (Exception ex)
							{
								await modalService.ShowExceptionAsync(ex, $"Nebylo možné smazat soubor. ({ex.Message})", true);
							}
						}
						finally
						{
							await progress.Finish();
							await modalService.CloseAsync(ModalButtonType.Close);

							dir.Refresh();
							await InvokeAsync(StateHasChanged);
						}
					}

					return true;
				});
		}

		/// <summary>
		/// Builds a zip of the current folder at a fixed virtual path, then opens that path in a
		/// new browser window. Any old archive is deleted first because ZipFile.CreateFromDirectory
		/// throws if the target file exists. Its parent folder is created on demand.
		/// </summary>
		protected async Task downloadAll(ManagedDir dir)
		{
			var di = new DirectoryInfo(dir.Path);
			await modalService.ShowConfirmAsync(
				"Stáhnout soubory",
				$"Opravdu chcete stáhnout všechny soubory ve složce '{di.Name}'?",
				async r =>
				{
					if (r == ModalButtonType.Yes)
					{
						progress = await modalService.ShowProgressAsync("Vytvářím archiv...");
						await progress.Init(-1, 0);

						var file = "/tmp/download.zip";
						try
						{
							try
							{
								var fsi = new FileInfo(Environment.Current.MapVirtualPath(file));
								if (fsi.Exists) fsi.Delete();
								if (!fsi.Directory!.Exists) fsi.Directory.Create();

								System.IO.Compression.ZipFile.CreateFromDirectory(currentDir!.Path, fsi.FullName);
							}
							catch (Exception ex)
							{
								// Clearing the path is what stops the window.open call below when
								// the archive could not be built.
								file = null!;
								await modalService.ShowExceptionAsync(ex, $"Nebylo možné smazat soubor. ({ex.Message})", true);
							}
						}
						finally
						{
							await progress.Finish();
							await modalService.CloseAsync(ModalButtonType.Close);

							dir.Refresh();
							await InvokeAsync(StateHasChanged);
						}

						if (!string.IsNullOrEmpty(file))
						{
							await jsRuntime.InvokeAsync<object>("open", file, "_blank");
						}
					}

					return true;
				});
		}

		/// <summary>
		/// Renames a folder or file through MoveTo, then updates Path and Name on the same node
		/// object so the tree and listing keep that instance. The new name is resolved through
		/// combineInRoot, so a name like "../x" throws and the error modal appears instead of a
		/// move. The last callback pre-fills the input with the current name.
		/// </summary>
		protected async Task rename(IManaged managed)
		{
			await modalService.ShowInputAsync<string>("Přejmenovat", "Zadejte nový název. Doporučujeme bez diakritiky a speciálních znaků.", async (r, s) =>
			{
				if (r == ModalButtonType.OK)
				{
					try
					{
						if (managed is ManagedDir dir)
						{
							var di = new DirectoryInfo(dir.Path);
							var newPath = combineInRoot(di.Parent!.FullName, s);
							di.MoveTo(newPath);

							dir.Path = newPath;
							dir.Name = s;
							dir.Refresh();
						}
						else if (managed is ManagedFile file)
						{
							var fi = new FileInfo(file.Path);
							var newPath = combineInRoot(fi.Directory!.FullName, s);
							fi.MoveTo(newPath);

							file.Path = newPath;
							file.Name = s;
						}
					}
					catch (Exception ex)
					{
						await modalService.ShowExceptionAsync(ex, $"Nebylo možné přejmenovat ({ex.Message})", true);
					}
					await InvokeAsync(StateHasChanged);
				}
			},
			opts =>
			{
				return Task.FromResult<string>(managed.Name);
			});
		}

		/// <summary>
		/// Opens the file's public URL in a new window through the JS open function.
		/// </summary>
		protected async Task download(ManagedFile f)
		{
			await jsRuntime.InvokeAsync<object>("open", getUrl(f), "_blank");
		}

		/// <summary>
		/// Only the current folder is refreshed; other tree nodes keep their earlier contents until
		/// they are refreshed themselves.
		/// </summary>
		protected async Task refresh()
		{
			currentDir!.Refresh();
			await InvokeAsync(StateHasChanged);
		}

		/// <summary>
		/// Maps a disk path to its public URL. Example: root "/srv/Media" and file
		/// "/srv/Media/Img/A.PNG" give "/Img/A.PNG", then "img/a.png" after lowercasing and
		/// trimming, then "/media/img/a.png". Backslashes become slashes, so Windows paths map the
		/// same way.
		/// </summary>
		protected string getUrl(IManaged managed)
		{
			var url = managed.Path.Substring(rootDir.Path.Length).Replace("\\", "/").ToLower().TrimStart('/');
			return "/media/" + url;
		}

		/// <summary>
		/// Writes the uploaded file into the current folder under its own name. File.Create
		/// replaces an existing file with that name. The listing is refreshed only on success; any
		/// failure, including a name outside the root, is shown in a modal.
		/// </summary>
		protected async Task fileUpload(IFileUploadInfo file)
		{
			try
			{
				using (var stream = File.Create(combineInRoot(currentDir!.Path, file.Name)))
				{
					await file.WriteToStreamAsync(stream);
				}
				await refresh();
			}
			catch (Exception ex)
			{
				await modalService.ShowExceptionAsync(ex, $"Nebylo možné nahrát soubor ({ex.Message})", true);
			}
		}

		/// <summary>
		/// Resolves name against baseDir and rejects any result outside the root. A separator is
		/// added to the root first so a sibling like "/srv/MediaX" does not pass as being inside
		/// "/srv/Media". The check is ordinal, and a result equal to the root itself also throws.
		/// </summary>
		private string combineInRoot(string baseDir, string name)
		{
			var root = Path.GetFullPath(rootDir.Path);
			if (!Path.EndsInDirectorySeparator(root)) root += Path.DirectorySeparatorChar;

			var full = Path.GetFullPath(Path.Combine(baseDir, name));
			if (!full.StartsWith(root, StringComparison.Ordinal))
				throw new UnauthorizedAccessException($"Cesta '{name}' leží mimo kořenovou složku.");

			return full;
		}

		/// <summary>
		/// Sequence numbers are hard-coded constants. Blazor diffs renders by them, so each must
		/// stay fixed and unique within its builder; a reused number can mix up sibling elements.
		/// </summary>
		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			// Until the state component supplies State, only a loading placeholder is rendered.
			if (State == null)
			{
				builder.AddMarkupContent(0, "<div class=\"loading\">loading...</div>");
			}
			else
			{
				builder.OpenElement(1, "div");
				builder.AddAttribute(2, "class", "file-manager");

				builder.OpenElement(3, "div");
				builder.AddAttribute(4, "class", "row fm-header");

				builder.OpenComponent<Button>(5);
				builder.AddComponentParameter(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => createDirectory(currentDir!)));
				builder.AddAttribute(7, "ChildContent", (RenderFragment)(content =>
				{
					content.OpenComponent<Icon>(8);
					content.AddComponentParameter(9, "Name", IconName.FolderPlus);
					content.CloseComponent();
					content.AddMarkupContent(10, "Nová složka");
				}));
				builder.CloseComponent();

				builder.OpenComponent<Button>(12);
				builder.AddComponentParameter(13, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => deleteFiles(currentDir!, false)));
				builder.AddAttribute(14, "ChildContent", (RenderFragment)(content =>
				{
					content.OpenComponent<Icon>(15);
					content.AddComponentParameter(16, "Name", IconName.Delete);
					content.CloseComponent();
					content.AddMarkupContent(17, "Smazat vše");
				}));
				builder.CloseComponent();

				builder.OpenComponent<Button>(19);
				builder.AddComponentParameter(20, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => downloadAll(currentDir!)));
				builder.AddAttribute(21, "ChildContent", (RenderFragment)(content =>
				{
					content.OpenComponent<Icon>(22);
					content.AddComponentParameter(23, "Name", "fa-download");
					content.CloseComponent();
					content.AddMarkupContent(24, "Stáhnout vše");
				}));
				builder.CloseComponent();

				// The selected-files delete button appears only while at least one file in the
				// current folder is checked. Check changes trigger the re-render that shows or
				// hides it.
				if (currentDir!.Files.Any(it => it.Selected))
				{
					builder.OpenComponent<Button>(25);
					builder.AddComponentParameter(26, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => deleteFiles(currentDir!, true)));
					builder.AddAttribute(27, "ChildContent", (RenderFragment)(content =>
					{
						content.OpenComponent<Icon>(28);
						content.AddComponentParameter(29, "Name", IconName.Delete);
						content.CloseComponent();
						content.AddMarkupContent(30, "Smazat vybrané");
					}));
					builder.CloseComponent();
				}

				builder.OpenElement(31, "div");
				builder.AddAttribute(32, "class", "ml-auto");
				builder.OpenElement(33, "div");
				builder.AddAttribute(34, "class", "upload-btn");
				builder.AddAttribute(35, "title", "Nahrát soubory");
				builder.OpenComponent<MultiFileUploadImplementation>(36);
				// The upload component reports each finished file to fileUpload and, in OnInit,
				// hands over the function that opens its picker.
				builder.AddComponentParameter(37, "OnUploaded", new Func<IFileUploadInfo, Task>(fileUpload));
				builder.AddComponentParameter(38, "OnInit", new Func<MultifileInitArgs, Task>(args => { openUpload = args.Open; return Task.CompletedTask; }));
				builder.CloseComponent();
				builder.OpenComponent<Icon>(39);
				builder.AddComponentParameter(40, "Name", IconName.FileUpload);
				// On the icon, not the button: the picker's own click bubbles up through the button.
				builder.AddAttribute(41, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => openUpload!()));
				builder.CloseComponent();
				builder.CloseElement();
				builder.CloseElement();
				builder.CloseElement();

				builder.OpenElement(42, "div");
				builder.AddAttribute(43, "class", "row");

				builder.OpenElement(44, "div");
				builder.AddAttribute(45, "class", "col-2 p-3");
				// The tree starts from a single root node. Children come lazily from d.Dirs, and
				// selection and expansion are two-way bound to currentDir and expandedDirs.
				builder.OpenComponent<TreeView<ManagedDir>>(46);
				builder.AddComponentParameter(47, "Nodes", new ManagedDir[] { rootDir });
				builder.AddComponentParameter(48, "GetChildNodes", new Func<ManagedDir, IEnumerable<ManagedDir>>(d => d.Dirs));
				builder.AddComponentParameter(49, "HasChildNodes", new Func<ManagedDir, bool>(d => d.HasDirs));
				builder.AddComponentParameter(50, "SelectedNode", currentDir);
				builder.AddComponentParameter(51, "SelectedNodeChanged", EventCallback.Factory.Create<ManagedDir>(this, changeCurrent));
				builder.AddComponentParameter(52, "ExpandedNodes", expandedDirs);
				builder.AddComponentParameter(53, "ExpandedNodesChanged", EventCallback.Factory.Create<IList<ManagedDir>>(this, (IList<ManagedDir> value) => expandedDirs = value));
				builder.AddAttribute(54, "NodeContent", (RenderFragment<ManagedDir>)(context => node =>
				{
					node.OpenElement(55, "span");
					// The dir-current class marks the node whose instance is currentDir; this
					// relies on the same ManagedDir objects being kept between renders.
					node.AddAttribute(56, "class", "dir " + (currentDir == context ? "dir-current" : ""));
					node.OpenComponent<Icon>(57);
					node.AddComponentParameter(58, "Name", IconName.Folder);
					node.CloseComponent();
					node.OpenElement(60, "span");
					node.AddAttribute(61, "class", "title");
					node.AddContent(62, context.Name);
					node.CloseElement();
					node.OpenComponent<Dropdown>(64);
					node.AddAttribute(65, "ChildContent", (RenderFragment)(dropdown =>
					{
						dropdown.OpenComponent<DropdownToggle>(66);
						dropdown.AddComponentParameter(67, "Split", true);
						dropdown.CloseComponent();
						dropdown.OpenComponent<DropdownMenu>(69);
						dropdown.AddAttribute(70, "ChildContent", (RenderFragment)(menu =>
						{
							// The root is compared by path and gets no rename or delete entry; it
							// only offers a new subfolder.
							if (context.Path != rootDir.Path)
							{
								menu.OpenComponent<DropdownItem>(71);
								menu.AddComponentParameter(72, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => rename(context)));
								menu.AddAttribute(73, "ChildContent", (RenderFragment)(item => item.AddMarkupContent(74, "Přejmenovat")));
								menu.CloseComponent();

								menu.OpenComponent<DropdownItem>(76);
								menu.AddComponentParameter(77, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => delete(context)));
								// Folders can be deleted from the tree only when they hold no
								// subfolders and no files, because DirectoryInfo.Delete without
								// recursion cannot remove a non-empty folder.
								menu.AddComponentParameter(78, "Disabled", context.HasDirs || context.HasFiles);
								menu.AddAttribute(79, "ChildContent", (RenderFragment)(item => item.AddContent(80, "Smazat")));
								menu.CloseComponent();
							}

							menu.OpenComponent<DropdownItem>(81);
							menu.AddComponentParameter(82, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => createDirectory(context)));
							menu.AddAttribute(83, "ChildContent", (RenderFragment)(item => item.AddMarkupContent(84, "Nová složka")));
							menu.CloseComponent();
						}));
						dropdown.CloseComponent();
					}));
					node.CloseComponent();
					node.CloseElement();
				}));
				builder.CloseComponent();
				builder.CloseElement();

				builder.OpenElement(86, "div");
				builder.AddAttribute(87, "class", "col-10 p-3");
				if (currentDir != null)
				{
					builder.OpenElement(88, "div");
					if (!currentDir.HasFiles)
					{
						builder.AddMarkupContent(89, "<div class=\"no-files\">složka je prázdná</div>");
					}
					foreach (var f in currentDir.Files)
					{
						builder.OpenElement(90, "div");
						// The lowercased extension becomes a CSS class, so styles can target file
						// types.
						builder.AddAttribute(91, "class", "file file-" + f.Extension.ToLower());
						builder.AddAttribute<MouseEventArgs>(92, "ondblclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => dblclick(f)));

						builder.OpenComponent<Check<bool>>(93);
						builder.AddComponentParameter(94, "Checked", f.Selected);
						builder.AddComponentParameter(95, "CheckedChanged", EventCallback.Factory.Create<bool>(this, (bool value) => f.Selected = value));
						// The expression lets the Check component identify the bound value,
						// alongside the Checked and CheckedChanged pair.
						builder.AddComponentParameter(96, "CheckedExpression", (Expression<Func<bool>>)(() => f.Selected));
						builder.CloseComponent();

						// Images show a preview loaded from their public URL, and other files show
						// the icon chosen for their type.
						if (f.IsImage())
						{
							builder.OpenElement(97, "div");
							builder.AddAttribute(98, "class", "img");
							builder.OpenElement(99, "img");
							builder.AddAttribute(100, "src", getUrl(f));
							builder.AddAttribute(101, "title", f.Name);
							builder.CloseElement();
							builder.CloseElement();
						}
						else
						{
							builder.OpenComponent<Icon>(102);
							builder.AddComponentParameter(103, "Name", f.GetIcon());
							builder.CloseComponent();
						}

						builder.OpenElement(104, "div");
						builder.AddAttribute(105, "class", "title");
						builder.AddAttribute(106, "title", f.Name);
						builder.AddContent(107, f.Name);
						builder.CloseElement();

						// The select button appears only when a host passed OnFileDblclick. It
						// runs the same handler as a double-click.
						if (OnFileDblclick != null)
						{
							builder.OpenComponent<Button>(108);
							builder.AddComponentParameter(109, "Class", "btn-select");
							builder.AddComponentParameter(110, "Color", Color.Primary);
							builder.AddComponentParameter(111, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => dblclick(f)));
							builder.AddAttribute(112, "ChildContent", (RenderFragment)(content => content.AddContent(113, "Vybrat")));
							builder.CloseComponent();
						}

						builder.OpenComponent<Dropdown>(114);
						// Unlike the row class above, the extension is not lowercased here.
						builder.AddComponentParameter(115, "Class", "file file-" + f.Extension);
						builder.AddAttribute(116, "ChildContent", (RenderFragment)(dropdown =>
						{
							dropdown.OpenComponent<DropdownToggle>(117);
							dropdown.AddComponentParameter(118, "Split", true);
							dropdown.CloseComponent();
							dropdown.OpenComponent<DropdownMenu>(120);
							dropdown.AddAttribute(121, "ChildContent", (RenderFragment)(menu =>
							{
								menu.OpenComponent<DropdownItem>(122);
								menu.AddComponentParameter(123, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => rename(f)));
								menu.AddAttribute(124, "ChildContent", (RenderFragment)(item => item.AddMarkupContent(125, "Přejmenovat")));
								menu.CloseComponent();

								menu.OpenComponent<DropdownItem>(127);
								menu.AddComponentParameter(128, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => delete(f)));
								menu.AddAttribute(129, "ChildContent", (RenderFragment)(item => item.AddContent(130, "Smazat")));
								menu.CloseComponent();

								menu.OpenComponent<DropdownItem>(132);
								menu.AddComponentParameter(133, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => download(f)));
								menu.AddAttribute(134, "ChildContent", (RenderFragment)(item => item.AddMarkupContent(135, "Stáhnout")));
								menu.CloseComponent();
							}));
							dropdown.CloseComponent();
						}));
						builder.CloseComponent();

						builder.CloseElement();
					}
					builder.CloseElement();
				}
				builder.CloseElement();
				builder.CloseElement();

				builder.AddMarkupContent(136, "<div class=\"fm-footer\"></div>");
				builder.CloseElement();
			}
		}
	}
}
