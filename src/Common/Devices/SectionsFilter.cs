/*
 * Parses comma-separated section filters and works out where each numbered section of an image
 * lies under a partition schema. It also names sections and tests whether a selection spans more
 * than one section. GetSections and CloneSections build SectionDescription lists by calling
 * FillSectionInfo for each index. FillSectionInfo dispatches to FillDU, FillCF1x, FillCF2x or
 * FillCFbx, which compute an offset and size and clip them to the file size (the CF ones through
 * CommonCF). SectionsFilter holds one parsed range, SectionDescription one section's geometry with
 * its loaded data and file system, and FilteredSections a lighter index, name and file-system
 * triple used when building suffixes.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Ru.RenleRen.Common.FS;
using Ru.RenleRen.Common.FS.Images;
using Ru.RenleRen.Types;
using Ru.RenleRen.Helpers;

namespace Ru.RenleRen.Common.Devices
{
	public static class SectionHelpers
	{
		/// <summary>
		/// Filter text that selects every section; GetSectionFilters compares against it with
		/// IsCIEQ.
		/// </summary>
		private const string allSectionName = "all";
		/// <summary>
		/// Leading part of the section names built by GetSectionNameForWinFS, for example
		/// "$$ection$.005".
		/// </summary>
		public const string SectionDeviceSuffix = "$$ection$";

		/// <summary>
		/// All sizes are in bytes, and S1Block is the 512-byte block that 32 MB sections reserve at
		/// their end.
		/// </summary>
		private const long S1Block = 512;
		private const long S1Mb = 1 * 1024 * 1024;
		private const long S32Mb = 32 * S1Mb;
		private const long SOneGB = 1024 * S1Mb;
		private const long S32MbMinus1Block = S32Mb - S1Block;

		/// <summary>
		/// A DU or small CF section spans 32 MB, but only 32 MB minus one block of it is usable;
		/// the 1 GB sizes carry no such reserve.
		/// </summary>
		private const long duSectionFullSize = S32Mb;
		private const long duSectionUsableSize = S32Mb - S1Block;

		private const long cfMBSectionFullSize = S32Mb;
		private const long cfMBSectionUsableSize = S32Mb - S1Block;
		private const long cf1GBSectionFullSize = 1 * SOneGB;
		/// <summary>
		/// Threshold for FillCF2x and FillCFbx: while more than this remains, the tail is still cut
		/// in 1 GB steps.
		/// </summary>
		private const long cf2GBSectionFullSize = 2 * 1 * SOneGB;

		/// <summary>
		/// Number of 1 GB steps that FillCF2x and FillCFbx take before they split the rest of the
		/// file; FillCFbx allows one more step when cfBound is 0.
		/// </summary>
		private const int max1GSchemaNum = 8;

		/// <summary>
		/// Parses text such as "0..3:fs,boot" into one SectionsFilter per comma-separated item.
		/// Each item is an optional ":filesystem" suffix after either "all", nothing, a single
		/// bound or a "from..to" range, and each bound is an int index or a name. isDefaultFromName
		/// marks items written without ':'. At the first bad item it stops with isCorrect false and
		/// a message, and later array slots stay null.
		/// </summary>
		public static (bool isCorrect, string messageText, SectionsFilter[] filters, bool[] isDefaultFromName) GetSectionFilters(this string sectionsFilters)
		{
			var sectionStringFilters = sectionsFilters.Split(',');
			bool isCorrect = true;
			var messageText = string.Empty;
			var filters = new SectionsFilter[sectionStringFilters.Length];
			var isDefaultFromName = new bool[sectionStringFilters.Length];
			for (int currFilterIndex = 0; currFilterIndex < sectionStringFilters.Length; currFilterIndex++)
			{
				var currStringFilter = sectionStringFilters[currFilterIndex];
				var fromToParts = currStringFilter.Split(':');
				isCorrect = fromToParts.Length <= 2;
				if (!isCorrect)
				{
					messageText = $"Section '{currStringFilter}' not supported";
					break;
				}
				FileSystem currFileSystem = FileSystem.NONE;
				// If the text after ':' is empty, as in "2:", FileSystem stays NONE, but the item
				// still has two parts, so isDefaultFromName is false.
				if (fromToParts.Length == 2 && fromToParts[1].IsNotNullOrEmpty())
				{
					isCorrect = fromToParts[1].ToEnumValue<FileSystem>(out currFileSystem);
					if (!isCorrect)
					{
						messageText = $"Section file system not supported '{fromToParts[1]}'";
						break;
					}
				}
				isDefaultFromName[currFilterIndex] = fromToParts.Length == 1;
				currStringFilter = fromToParts[0];
				// Both "all" and an empty item such as ":fs" select every section; the indexes
				// stay -1 and the names stay empty.
				var isAll = currStringFilter.IsCIEQ(allSectionName) || currStringFilter.IsNullOrEmpty();
				var fromIndex = -1;
				var fromName = string.Empty;
				var toIndex = -1;
				var toName = string.Empty;
				if (!isAll)
				{
					// ".." separates from and to, so "1..2..3" splits into three parts and is
					// rejected.
					fromToParts = currStringFilter.Split(new string[] { ".." }, StringSplitOptions.None);
					isCorrect = fromToParts.Length <= 2;
					if (!isCorrect)
					{
						messageText = $"Sections range not supported '{currStringFilter}'";
						break;
					}
					var currBound = fromToParts[0];
					if (int.TryParse(currBound, out var tempIndex))
					{
						fromIndex = tempIndex;
					}
					else
					{
						fromName = currBound;
					}

					// A lone bound gives a one-section range, because to copies from. With mixed
					// kinds, as in "2..boot", toIndex keeps 2 from this copy while toName becomes
					// "boot".
					toIndex = fromIndex;
					toName = fromName;
					if (fromToParts.Length == 2)
					{
						currBound = fromToParts[1];
						if (int.TryParse(currBound, out var tempIntTo))
						{
							toIndex = tempIntTo;
						}
						else
						{
							toName = currBound;
						}
					}
				}
				filters[currFilterIndex] = new SectionsFilter(isAll, fromIndex, fromName, toIndex, toName, currFileSystem);
			}
			// isCorrect holds only the last check made, so it is true only when every item parsed.
			return (isCorrect, messageText, filters, isDefaultFromName);
		}

		/// <summary>
		/// Copies the filters for a path target. A lone filter has both indexes forced to 0. A
		/// filter that named a file system gets defaultFS instead, while NONE stays NONE. Names are
		/// carried over unchanged.
		/// </summary>
		public static SectionsFilter[] ForPathFS(this SectionsFilter[] inFilters, FileSystem defaultFS = FileSystem.WinFS)
		{
			SectionsFilter[] outFilters = new SectionsFilter[inFilters.Length] ;

			bool isOneSectionFilter = inFilters.Length == 1;
			for (int i = 0; i < inFilters.Length; i++)
			{
				var currFilter = inFilters[i];
				var fromIndex = isOneSectionFilter ? 0 : currFilter.FromIndex;
				var toIndex = isOneSectionFilter ? 0 : currFilter.ToIndex;
				outFilters[i] = new SectionsFilter(currFilter.IsAll, fromIndex, currFilter.FromName, toIndex, currFilter.ToName, currFilter.FileSystem == FileSystem.NONE ? FileSystem.NONE : defaultFS);
			}

			return outFilters;
		}

		/// <summary>
		/// Clones each description onto defaultFileSystem and recomputes its geometry for schema
		/// and fileSize. For SectionSchemas.Path the offset is zeroed, and since FillSectionInfo
		/// has no Path case, the cloned sizes are kept. Every section is processed even after a
		/// failure, because &amp;= keeps going, but any failure returns an empty list.
		/// </summary>
		public static (bool isCorrect, List<SectionDescription> sections) CloneSections(this SectionSchemas schema, List<SectionDescription> sectionDescriptions, long fileSize, bool isCreateImage, FileSystem defaultFileSystem)
		{
			var isCorrect = true;
			var outSections = new List<SectionDescription>();
			for (var i = 0; i < sectionDescriptions.Count; i++)
			{
				var currSection = sectionDescriptions[i].Clone(defaultFileSystem);
				if (schema == SectionSchemas.Path)
				{
					currSection.Offset = 0;
				}
				isCorrect &= FillSectionInfo(currSection, schema, fileSize, isCreateImage);
				outSections.Add(currSection);
			}
			return (isCorrect, isCorrect ? outSections : new List<SectionDescription>());
		}

		/// <summary>
		/// Generates sections 0, 1, 2 and so on until the furthest section end reaches fileSize.
		/// For example, DU with a 100 MB file gives three 32 MB sections and a fourth of 4 MB at
		/// offset 96 MB. A fileSize of zero or less returns true with no sections.
		/// </summary>
		public static (bool isCorrect, List<SectionDescription> sections) GetSections(this SectionSchemas schema, long fileSize, bool isCreateImage, FileSystem defaultFileSystem)
		{
			var isCorrect = true;
			var descriptions = new List<SectionDescription>();
			if (fileSize > 0)
			{
				int index = 0;
				do
				{
					var currSection = new SectionDescription(index, string.Empty, defaultFileSystem);
					// The Size > 0 test ends the loop for schemas that leave the size at 0;
					// without it, the required file size would never grow. On failure, the
					// sections added so far are still returned.
					isCorrect = currSection.FillSectionInfo(schema, fileSize, isCreateImage) && currSection.Size > 0;
					if (!isCorrect)
					{
						break;
					}
					descriptions.Add(currSection);
					index += 1;
				}
				while (descriptions.GetRequiredFileSize() < fileSize);
			}
			return (isCorrect, descriptions);
		}

		/// <summary>
		/// Sets Offset, Size and UsableSize from the section's Index under schema; a negative Index
		/// makes the DU and CF helpers return false. cfBound is how many 32 MB sections come before
		/// the 1 GB ones. It is 64 for the x2 schemas, which jump to the x1 case and keep 64, 32
		/// for x1, and 0 for x0. A schema without a case leaves the section unchanged and returns
		/// true.
		/// </summary>
		public static bool FillSectionInfo(this SectionDescription section, SectionSchemas schema, long fileSize, bool isCreateImage)
		{
			var isCorrect = true;
			var schemaNum = section.Index;
			var isNumeric = schemaNum >= 0;
			var cfBound = 0;
			switch (schema)
			{
				case SectionSchemas.None:
					{
						// With a zero fileSize, the section keeps whatever sizes it already had.
						if (fileSize != 0) {
							section.UsableSize = section.Size = fileSize;
						}
						break;
					}
				case SectionSchemas.DU:
					{
						isCorrect = FillDU(section, fileSize, isCreateImage, isNumeric, schemaNum);
						break;
					}
				case SectionSchemas.Tape:
					{
						// Tape schemas throw here, so callers must not pass them.
						throw new NotImplementedException("SectionHelpers.FillSectionInfo TAPE!!");
					}
				case SectionSchemas.CF12:
					{
						cfBound = 64;
						goto case SectionSchemas.CF11;
					}
				case SectionSchemas.CF11:
					{
						cfBound = cfBound == 0 ? 32 : cfBound;
						isCorrect = FillCF1x(section, fileSize, isCreateImage, isNumeric, schemaNum, cfBound);
						break;
					}
				case SectionSchemas.CF10:
					{
						isCorrect = FillCF1x(section, fileSize, isCreateImage, isNumeric, schemaNum, cfBound);
						break;
					}
				case SectionSchemas.CF22:
					{
						cfBound = 64;
						goto case SectionSchemas.CF21;
					}
				case SectionSchemas.CF21:
					{
						cfBound = cfBound == 0 ? 32 : cfBound;
						isCorrect = FillCF2x(section, fileSize, isCreateImage, isNumeric, schemaNum, cfBound);
						break;
					}
				case SectionSchemas.CF20:
					{
						isCorrect = FillCF2x(section, fileSize, isCreateImage, isNumeric, schemaNum, cfBound);
						break;
					}
				case SectionSchemas.CFb2:
					{
						cfBound = 64;
						goto case SectionSchemas.CFb1;
					}
				case SectionSchemas.CFb1:
					{
						cfBound = cfBound == 0 ? 32 : cfBound;
						isCorrect = FillCFbx(section, fileSize, isCreateImage, isNumeric, schemaNum, cfBound);
						break;
					}
				case SectionSchemas.CFb0:
					{
						isCorrect = FillCFbx(section, fileSize, isCreateImage, isNumeric, schemaNum, cfBound);
						break;
					}
			}
			return isCorrect;
		}

		/// <summary>
		/// Section n covers n*32 MB up to (n+1)*32 MB. A section wholly inside the file gets the
		/// full size, with its last block not usable. A section that the file end cuts through is
		/// clipped and fully usable. A section past the end is accepted at full size only when
		/// creating an image; otherwise the result is false.
		/// </summary>
		private static bool FillDU(SectionDescription section, long fileSize, bool isCreateImage, bool isNumeric, int schemaNum)
		{
			var isCorrect = false;
			if (isNumeric)
			{
				section.Offset = schemaNum * duSectionFullSize;
				if (section.Offset + duSectionFullSize <= fileSize)
				{
					section.Size = duSectionFullSize;
					section.UsableSize = duSectionUsableSize;
					isCorrect = true;
				}
				else
				if (section.Offset < fileSize)
				{
					section.Size = fileSize - section.Offset;
					section.UsableSize = section.Size;
					isCorrect = true;
				}
				else
				if (isCreateImage)
				{
					section.Size = duSectionFullSize;
					section.UsableSize = duSectionUsableSize;
					isCorrect = true;
				}
			}
			return isCorrect;
		}

		/// <summary>
		/// Indexes below cfBound are 32 MB sections, and later ones are 1 GB sections placed after
		/// cfBound*32 MB. For example, CF11 (bound 32) with index 33 gives offset 32*32 MB + 1*1 GB
		/// = 2 GB and size 1 GB. With bound 0 (CF10), index n sits at n GB.
		/// </summary>
		private static bool FillCF1x(SectionDescription section, long fileSize, bool isCreateImage, bool isNumeric, int schemaNum, int cfBound)
		{
			var isCorrect = false;
			if (isNumeric)
			{
				var calcOffset = (schemaNum < cfBound ? schemaNum : cfBound) * cfMBSectionFullSize;
				var calcSize = schemaNum < cfBound ? cfMBSectionFullSize : cf1GBSectionFullSize;
				var calcUsableSize = schemaNum < cfBound ? cfMBSectionUsableSize : cf1GBSectionFullSize;
				if (schemaNum >= cfBound)
				{
					schemaNum -= cfBound;
					calcOffset += schemaNum * cf1GBSectionFullSize;
				}
				isCorrect = CommonCF(section, isCreateImage, fileSize, calcOffset, calcSize, calcUsableSize);
			}
			return isCorrect;
		}

		/// <summary>
		/// Works like FillCF1x, but after 8 whole 1 GB steps, or once under 2 GB remains, the rest
		/// of the file is divided by relative index. Indexes 8 and 9 share the rest as two
		/// block-aligned halves after 1 MB plus two blocks are reserved, and 10 is that 1 MB. Index
		/// 11 is the first of the two blocks, and any other index gets the second.
		/// </summary>
		private static bool FillCF2x(SectionDescription section, long fileSize, bool isCreateImage, bool isNumeric, int schemaNum, int cfBound)
		{
			var isCorrect = false;
			if (isNumeric)
			{
				var calcOffset = (schemaNum < cfBound ? schemaNum : cfBound) * cfMBSectionFullSize;
				var calcSize = schemaNum < cfBound ? cfMBSectionFullSize : cf1GBSectionFullSize;
				var calcUsableSize = schemaNum < cfBound ? cfMBSectionUsableSize : cf1GBSectionFullSize;
				var multy1Gb = max1GSchemaNum;
				if (schemaNum >= cfBound)
				{
					schemaNum -= cfBound;
					var i = 0L;
					var leftFileSize = fileSize - calcOffset;
					// The loop stops at the requested section, after 8 steps, or when no more than
					// 2 GB would remain. If the split condition below then fails, the section
					// keeps its 1 GB size at the offset reached.
					while (i < schemaNum && i < multy1Gb && leftFileSize > cf2GBSectionFullSize)
					{
						i += 1;
						leftFileSize -= SOneGB;
						calcOffset += SOneGB;
					}
					if (i >= multy1Gb || leftFileSize < cf2GBSectionFullSize)
					{
						// Example: CF21 with a 12 GB file. The 1 GB part starts at 1 GB, and eight
						// steps reach 9 GB with 3 GB left. calcData = 3 GB - 1 MB - 1024 =
						// 3220175872, and calc1By2*512 = 1610087936. So relative 8 and 9 are each
						// 1610087936 bytes, followed by 1 MB and then two blocks, ending exactly
						// at 12 GB.
						var calcData = leftFileSize - S1Mb - S1Block - S1Block;
						var calc1By2 = calcData / S1Block / 2;
						switch (schemaNum - multy1Gb)
						{
							case (0):
								{
									calcSize = calc1By2 * S1Block;
									calcUsableSize = calcSize;
									break;
								}
							case (1):
								{
									calcOffset += calc1By2 * S1Block;
									calcSize = calcData - calc1By2 * S1Block;
									calcUsableSize = calcSize;
									break;
								}
							case (2):
								{
									calcOffset += calcData;
									calcSize = S1Mb;
									calcUsableSize = calcSize;
									break;
								}
							case (3):
								{
									calcOffset += calcData + S1Mb;
									calcSize = S1Block;
									calcUsableSize = calcSize;
									break;
								}
							default:
								{
									calcOffset += calcData + S1Mb + S1Block;
									calcSize = S1Block;
									calcUsableSize = calcSize;
									break;
								}
						}
					}
				}
				isCorrect = CommonCF(section, isCreateImage, fileSize, calcOffset, calcSize, calcUsableSize);
			}
			return isCorrect;
		}

		/// <summary>
		/// Steps the same way as FillCF2x, with 9 steps allowed when cfBound is 0, then splits the
		/// remainder with no reserved megabyte. The relative index equal to the step limit gets
		/// half the remainder, block aligned, plus 512 MB (plus 1 GB when cfBound is 64); any other
		/// index gets what follows. Example: CFb1 with 12 GB. Relative 8 is 1.5 GB + 512 MB = 2 GB
		/// at 9 GB, and relative 9 is 1 GB at 11 GB.
		/// </summary>
		private static bool FillCFbx(SectionDescription section, long fileSize, bool isCreateImage, bool isNumeric, int schemaNum, int cfBound)
		{
			bool isCorrect = false;
			if (isNumeric)
			{
				var calcOffset = (schemaNum < cfBound ? schemaNum : cfBound) * cfMBSectionFullSize;
				var calcSize = schemaNum < cfBound ? cfMBSectionFullSize : cf1GBSectionFullSize;
				var calcUsableSize = schemaNum < cfBound ? cfMBSectionUsableSize : cf1GBSectionFullSize;
				var multy1Gb = max1GSchemaNum;
				if (cfBound == 0)
				{
					multy1Gb += 1;
				}
				if (schemaNum >= cfBound)
				{
					schemaNum -= cfBound;
					var i = 0L;
					var leftFileSize = fileSize - calcOffset;
					while (i < schemaNum && i < multy1Gb && leftFileSize > cf2GBSectionFullSize)
					{
						i += 1;
						leftFileSize -= SOneGB;
						calcOffset += SOneGB;
					}
					if (i >= multy1Gb || leftFileSize < cf2GBSectionFullSize)
					{
						var calc1By2 = leftFileSize / S1Block / 2;
						if (schemaNum == multy1Gb)
						{
							calcSize = calc1By2 * S1Block;
							calcSize += SOneGB >> 1;
							if (cfBound == 64)
							{
								calcSize += SOneGB >> 1;
							}
							calcUsableSize = calcSize;
						}
						else
						{
							calcOffset += calc1By2 * S1Block;
							calcOffset += SOneGB >> 1;
							if (cfBound == 64)
							{
								calcOffset += SOneGB >> 1;
							}
							calcSize = leftFileSize - calc1By2 * S1Block;
							calcSize -= SOneGB >> 1;
							if (cfBound == 64)
							{
								calcSize -= SOneGB >> 1;
							}
							calcUsableSize = calcSize;
						}
					}
				}
				isCorrect = CommonCF(section, isCreateImage, fileSize, calcOffset, calcSize, calcUsableSize);
			}
			return isCorrect;
		}

		/// <summary>
		/// Places a section at baseOffset and clips it the same way FillDU does. It gets the full
		/// and usable sizes if it fits, the remaining bytes (all usable) if the file ends inside
		/// it, and the full sizes past the end only when creating an image. Otherwise it returns
		/// false, with Offset already set.
		/// </summary>
		private static bool CommonCF(SectionDescription section, bool isCreateImage, long fileSize, long baseOffset, long fullSize, long usableSize)
		{
			var isCorrect = false;
			section.Offset = baseOffset;
			if (section.Offset + fullSize <= fileSize)
			{
				section.Size = fullSize;
				section.UsableSize = usableSize;
				isCorrect = true;
			}
			else
			if (section.Offset < fileSize)
			{
				section.Size = fileSize - section.Offset;
				section.UsableSize = section.Size;
				isCorrect = true;
			}
			else
			if (isCreateImage)
			{
				section.Size = fullSize;
				section.UsableSize = usableSize;
				isCorrect = true;
			}
			return isCorrect;
		}

		/// <summary>
		/// Returns the largest Offset + Size among the sections, which is how long a file must be
		/// to hold them all; an empty sequence gives 0.
		/// </summary>
		public static long GetRequiredFileSize(this IEnumerable<SectionDescription> sections)
		{
			var fileSize = 0L;
			foreach (var currSection in sections)
			{
				if (fileSize < currSection.Offset + currSection.Size)
				{
					fileSize = currSection.Offset + currSection.Size;
				}
			}
			return fileSize;
		}

		/// <summary>
		/// True when at least one filter exists and either there are several or the single one is
		/// not "all".
		/// </summary>
		public static bool IsMultiSections(this SectionsFilter[] sectionsFilters)
		{
			return sectionsFilters.IsNotNullOrEmpty() && (sectionsFilters.Length > 1 || !sectionsFilters[0].IsAll);
		}

		/// <summary>
		/// A list counts as multi-section when it has several entries, or when its one entry has a
		/// positive index or a name; a lone unnamed section 0 does not count.
		/// </summary>
		public static bool IsMultiSections(this List<SectionDescription> sections)
		{
			return sections.IsNotNullOrEmpty() && (sections.Count > 1 || sections[0].Index > 0 || sections[0].Name.IsNotNullOrEmpty());
		}

		public static bool IsMultiSections(this List<FilteredSections> sections)
			{
			return sections.IsNotNullOrEmpty() && (sections.Count > 1 || sections[0].Index > 0 || sections[0].Name.IsNotNullOrEmpty());
		}

		/// <summary>
		/// Unlike IsMultiSections, this needs at least one element, and any non-zero index,
		/// including a negative one, counts.
		/// </summary>
		public static bool IsMultiSectionsForWinFS(this List<SectionDescription> sections)
		{
			return sections.Count > 1 || sections[0].Index != 0 || sections[0].Name.IsNotNullOrEmpty();
		}

		/// <summary>
		/// Builds names such as "$$ection$.005", or "$$ection$.005.boot" for a section named
		/// "boot"; the "000" format pads the index to three digits.
		/// </summary>
		public static string GetSectionNameForWinFS(this SectionDescription section)
		{
			var sectionName = SectionDeviceSuffix + "." + section.Index.ToString("000");
			if (section.Name.IsNotNullOrEmpty())
			{
				sectionName += "." + section.Name;
			}
			return sectionName;
		}

		/// <summary>
		/// Starts with the first section's suffix, which alone includes the schema part, then
		/// collapses runs of consecutive indexes into ".." ranges. For example, indexes 1, 2, 3 and
		/// 7 give ".s001..s003.s007" after the schema part. At least one section is required.
		/// </summary>
		public static string GetAllSectionsSuffix(this List<FilteredSections> sections, SectionSchemas schema)
		{
			var suffix= string.Empty;
			suffix += sections[0].GetSectionSuffix(schema);
			
			if (sections.Count > 1)
			{
				var inSeq = false;
				var toSectionNum = 0;
				var prevSectionNum = sections[0].Index;
				for (var i = 1; i < sections.Count; i += 1)
				{
					// toSectionNum stores the list position of the run's last element, not that
					// element's Index.
					if (prevSectionNum + 1 == sections[i].Index)
					{
						inSeq = true;
						toSectionNum = i;
					}
					else
					{
						if (inSeq)
						{
							suffix += ".";
							suffix += sections[toSectionNum].GetSectionSuffix(SectionSchemas.None);
							inSeq = false;
						}
						suffix += sections[i].GetSectionSuffix(SectionSchemas.None);
					}
					prevSectionNum = sections[i].Index;
				}
				if (inSeq)
				{
					suffix += ".";
					suffix += sections[toSectionNum].GetSectionSuffix(SectionSchemas.None);
				}
			}
			
			return suffix;
		}

		/// <summary>
		/// Returns "." plus the schema name (unless the schema is None), followed by "." plus the
		/// section name, or ".s" plus the index padded to three digits when the section has no
		/// name.
		/// </summary>
		private static string GetSectionSuffix(this FilteredSections section, SectionSchemas schema)
		{
			var schemaSuffix = string.Empty;
			var sectionSuffix = string.Empty;
			if (schema != SectionSchemas.None)
			{
				schemaSuffix = "." + schema.GetName();
			}
			if (section.Name.IsNotNullOrEmpty())
			{
				sectionSuffix += ("." + section.Name);
			}
			else
			{
				sectionSuffix = ".s" + section.Index.ToString().PadLeft(3, '0');
			}
			return schemaSuffix+sectionSuffix;
		}


		/// <summary>
		/// Copies each element with Clone; a null array gives null.
		/// </summary>
		private static SectionDescription[] CloneSectionDescription(this SectionDescription[] sectionDescription)
		{
			SectionDescription[] result = null;
			if (sectionDescription.IsNotNull())
			{
				result = new SectionDescription[sectionDescription.Length];
				for (int i = 0; i < sectionDescription.Length; i += 1) {
					result[i] = sectionDescription[i].Clone();
				}
			}
			return result;
		}
	}

	/// <summary>
	/// One parsed filter item: either all sections, or a range with an optional file system (NONE
	/// when none is given). Each bound is an index (-1 when given by name) or a name (empty when
	/// given by index).
	/// </summary>
	public class SectionsFilter
	{
		public bool IsAll;
		public int FromIndex;
		public int ToIndex;
		public string FromName;
		public string ToName;
		public FileSystem FileSystem;

		public SectionsFilter(bool isAll, int fromIndex, string fromName, int toIndex, string toName, FileSystem fileSystem)
		{
			this.IsAll = isAll;
			this.FromIndex = fromIndex;
			this.ToIndex = toIndex;
			this.FromName = fromName;
			this.ToName = toName;
			this.FileSystem = fileSystem;
		}

		/// <summary>
		/// A null name would throw here; filters built by GetSectionFilters always have at least
		/// string.Empty.
		/// </summary>
		public SectionsFilter Clone()
		{
			return new SectionsFilter(this.IsAll, this.FromIndex, (string)this.FromName.Clone(), this.ToIndex, (string)this.ToName.Clone(), this.FileSystem);
		}

		public static SectionsFilter[] Clone(SectionsFilter[] sectionsFilters)
		{
			var outFilters = new SectionsFilter[sectionsFilters.Length];
			for (var i = 0; i < outFilters.Length; i++)
			{
				outFilters[i] = sectionsFilters[i].Clone();
			}
			return outFilters;
		}
	}

	/// <summary>
	/// One section of an image: its Offset, total Size and UsableSize in bytes, the file system it
	/// is read as, and, once loaded, its block data and file-system object.
	/// </summary>
	public class SectionDescription
	{
		public int Index;
		public string Name;
		public FileSystem FileSystem;
		public bool IsInFileExists;
		public long Offset;
		public long UsableSize;
		public long Size;
		public bool IsDDMayBePatched;
		public BlocksImage Data;

		public BFileSystem FS;

		/// <summary>
		/// The name and file system as constructed, so that Clean can restore them after later
		/// changes.
		/// </summary>
		private readonly string savedSectionName;
		private readonly FileSystem savedFileSystem;
		public SectionDescription(int sectionIndex, string sectionName, FileSystem fileSystem)
		{
			this.Index = sectionIndex;
			this.Name = sectionName;
			this.FileSystem = fileSystem;
			this.IsInFileExists = true;
			savedSectionName = sectionName;
			savedFileSystem = fileSystem;
		}

		/// <summary>
		/// Returns the section to its just-constructed geometry, drops the loaded data and destroys
		/// the file-system object. Index, IsInFileExists and IsDDMayBePatched are kept.
		/// </summary>
		public void Clean()
		{
			this.Name = savedSectionName;
			this.FileSystem = savedFileSystem;
			this.Offset = 0;
			this.UsableSize = 0;
			this.Size = 0;
			this.Data = null;
			if (this.FS.IsNotNull())
			{
				this.FS.Destroy();
				this.FS = null;
			}
		}

		/// <summary>
		/// Copies the index, name, file system, geometry and IsDDMayBePatched. Data and FS are not
		/// carried over, and the constructor resets IsInFileExists to true.
		/// </summary>
		public SectionDescription Clone()
		{
			return new SectionDescription(this.Index, this.Name, this.FileSystem) { Offset = this.Offset, UsableSize = this.UsableSize, Size = this.Size, IsDDMayBePatched = this.IsDDMayBePatched };
		}

		/// <summary>
		/// Makes the same copy with another file system, which also becomes the value that Clean
		/// restores.
		/// </summary>
		public SectionDescription Clone(FileSystem fileSystem)
		{
			return new SectionDescription(this.Index, this.Name, fileSystem) { Offset = this.Offset, UsableSize = this.UsableSize, Size = this.Size, IsDDMayBePatched = this.IsDDMayBePatched };
		}
	}

	/// <summary>
	/// Index, name and file system of a chosen section, as read by IsMultiSections and
	/// GetAllSectionsSuffix.
	/// </summary>
	public class FilteredSections
	{
		public int Index;
		public string Name;
		public FileSystem FileSystem;
		public FilteredSections(int index, string name, FileSystem fileSystem)
		{
			this.Index = index;
			this.Name = name;
			this.FileSystem = fileSystem;
		}
	}

}
