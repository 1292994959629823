/*
 * Splits a scanned file into output parts by the barcodes found on its pages, saves each part,
 * exports one result record per part and then deletes the source file. With no barcodes,
 * SplitDocument emits a single error part covering every page. Otherwise it shifts barcode pages
 * to zero-based, walks the pages in pairs and lets ClassifyPage pick a category for each pair,
 * building a list of SplitCommandTableModel parts. CollectSameBarcodePages and GetAdjacentPages
 * extend a part with other pages carrying the same barcode text, and can produce one extra error
 * part for a neighbouring page. Page numbers are shifted back to one-based before output paths are
 * assigned, and the source is deleted only after results are exported.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using BarcodeOCR.Contracts.Models;
using BarcodeOCR.Contracts.Models.Renaming;
using BarcodeOCR.Core.Models;
using ContractsModels = BarcodeOCR.Contracts.Models;

namespace BarcodeSplitting
{
	/// <summary>
	/// Has no fields, so all state for one split lives in SplitDocument's locals and in the arrays
	/// and models passed to the helper methods.
	/// </summary>
	internal static  class PageSplitter
	{

/// <summary>
/// Expects barcodes to carry one-based page numbers and pageCount to be the number of pages in
/// queueData.FilePath. Each part's PageNumbers, BarcodeText and IsErrorDocument decide how it is
/// saved and what result is exported for it.
/// </summary>
internal  static  void SplitDocument ( ContractsModels . QueueData  queueData ,  ContractsModels . CustomBarcode [ ]  barcodes ,  int  pageCount )
		{
			// With no barcodes at all, the whole file becomes one error part covering pages 1 to
			// pageCount; this path does not reach the page loop.
			if  ( ! barcodes . Any (  )  )
				{
					// The report code 0x7F1 is used again below for each error part, and 0x7F8 for
					// each regular part.
					UiProgressReporter . Report (  Path . GetFileName (  queueData . FilePath  )  ,  1 , 0x7F1 , @"No Barcode Found On any page"  ) ;

					// Example: pageCount 3 gives pages 1, 2 and 3, already one-based, so this path
					// needs no shift.
					var  modelPage  =  Enumerable . Range ( 1 , pageCount ) . ToList (  )  ;


					var  newSplitModel = new  SplitCommandTableModel ( "" ,  modelPage . ToList (  )  ,  true )  {
                        ErrorReason  =  ErrorReason . Document_Barcode_Not_Found
                    }  ;
					var  processedSplit =  FileNameBuilder . AssignOutputPath ( queueData ,  newSplitModel ,  true )  ;

					OutputDispatcher . SaveImageWithPdfFirst (  queueData ,  processedSplit ,  barcodes )  ;

					var  errorTuples = new  List <  EATuple >
					{
                        new  EATuple
						{
							Barcode  =  "" ,
							FilePath  =  processedSplit . FullOutputPath ,
							Result  =  true
						}
					}  ;

					// Exports a single record with an empty barcode for the whole-file part.
					DocumentFileOperations . ExportResults (  queueData.ConfigData , queueData . FilePath ,  errorTuples  )  ;
					UiProgressReporter . Report (  Path . GetFileName (  queueData . FilePath  )  ,  1 , 0x7F8 , Path . GetFileName ( processedSplit . FullOutputPath ) + StringTable . ReadString ( 12900 ) + newSplitModel . PageNumbers . Count + StringTable . ReadString ( 12900 ) + newSplitModel . PageNumbers . Count + @" pages created"   )  ;

					// Unlike the end of the split path, this delete is not inside a try block, so
					// a failed delete propagates to the caller.
					if  ( ! File . Exists (  queueData . FilePath  )  )
					   return;
                    File . Delete (  queueData . FilePath  )  ;
                    Logger2 . Log (  StringTable . ReadString ( 14644 )  )  ;

					return ;
				}
				else
				{
					Logger2 . Log (  @"Barcode List Found Split Performing"  )  ;
					Logger2 . Log (  @"Split to Page # or BEFORE Page # "+  pageCount + @": Barcode values are: "  )  ;
				}
            // The rules below count pages from 0; the barcodes and the writers count from 1.
            barcodes = barcodes . Select ( x => new ContractsModels . CustomBarcode { BarcodeString = x . BarcodeString , Page = x . Page - 1 , Type = x . Type , SourceInformation = x . SourceInformation } ) . ToArray ( ) ;
            // The sort order decides which barcode FirstOrDefault returns for a page that has
            // several, here and in the helper methods.
            Array . Sort ( barcodes , new  CustomBarcodeComparer (  )  )  ;
            var  splitData = new  List <  SplitCommandTableModel >(   )  ;
            Logger2 . Log (  "\n"  )  ;
            // The loop includes pageCount itself; at that index ClassifyPage returns 4, which no
            // case handles, so nothing is added. Example: pageCount 4 runs indices 0 to 4.
            for ( int  pageIndex  =  0 ;  pageIndex <= pageCount ;  pageIndex  ++  )
				{
					var  atPageNumber = pageIndex ;
						var  atNextPageNumber = pageIndex + 1 ;
					var  splitModel = new  SplitCommandTableModel(   )  ;

					// A page already listed in an earlier part, usually as the second page of a
					// pair, is skipped, so most iterations advance two pages at a time.
					if  ( splitData . Any (  x  =>  ( x . PageNumbers . Contains (  atPageNumber )  ||  x . PageNumbers . Contains (  atPageNumber ) )  )  )
					   continue;

					// Here criticalBarcode is the barcode on the current page and
					// nextCriticalBarcode the one on the following page, as inside ClassifyPage.
					var  criticalBarcode = barcodes . FirstOrDefault (  x  =>  x . Page  ==  atPageNumber )  ;
					var  nextCriticalBarcode = barcodes . FirstOrDefault (  x  =>  x . Page  ==  atNextPageNumber )  ;

					// ClassifyPage also takes the first barcode of a page that carries several.
					int  condition = ClassifyPage ( atPageNumber , barcodes , pageCount ) ;
					// Case numbers follow ClassifyPage: 0 for two different barcodes or an
					// unbarcoded next page at certain indices, 1 for any other unbarcoded next
					// page, 2 when only the next page has a barcode, 3 when both pages share the
					// same text.
					switch ( condition )
					{
					case 0:
						Console . WriteLine (  @"Case 1"  )  ;

						// Case 0 is also returned when the next page has no barcode, so
						// criticalBarcode can be null here.
						if  ( criticalBarcode  ==  null )
						{
							splitModel . PageNumbers . AddRange (  new  Collection <  int >(  )
							{
								atPageNumber ,
								 atNextPageNumber
							}  )  ;
							splitModel . BarcodeText  =  string . Empty ;
							splitModel . ErrorReason  =  ErrorReason . Document_Barcode_Not_Found ;
							splitModel . IsErrorDocument  =  true ;
						}
						else
						{
							splitModel . PageNumbers . AddRange (  new  Collection <  int >(  )
							{
								atPageNumber ,
								 atNextPageNumber
							}  )  ;
							splitModel . BarcodeText  =  criticalBarcode . BarcodeString ;
							splitModel . IsErrorDocument  =  false ;


							// CollectSameBarcodePages fills this model only when a neighbour of a
							// same-text barcode carries a different barcode; it then describes an
							// error part for that neighbour page.
							var  remainingPages = new  SplitCommandTableModel (   )  ;
							var  additionalPages = CollectSameBarcodePages ( criticalBarcode , barcodes , pageCount , ref  remainingPages  )  ;

							if  ( remainingPages . PageNumbers . Count  >  1 )
							{
								splitData . Add ( remainingPages )  ;
							}
							// Pages from every barcode with the same text are appended, so a part
							// can list pages outside the current pair, and later iterations skip
							// any page it already holds.
							splitModel . PageNumbers . AddRange (  additionalPages )  ;
						}

						break ;
					case 1:
						Console . WriteLine (  @"Case 2"  )  ;

						splitModel . PageNumbers . AddRange (  new  Collection <  int >(  )
						{
							atPageNumber ,
							atNextPageNumber
						}  )  ;

						// Case 1 pairs the page with its unbarcoded successor; the pair is an
						// error part unless the current page has a barcode.
						if  ( criticalBarcode  ==  null )
						{
							splitModel . BarcodeText  =  string . Empty ;
							splitModel . ErrorReason  =  ErrorReason . Document_Barcode_Not_Found ;
							splitModel . IsErrorDocument  =  true ;
						}
						else
						{
							splitModel . BarcodeText  =  criticalBarcode . BarcodeString ;
							splitModel . IsErrorDocument  =  false ;

						}
						break ;
					case 2:
						Console . WriteLine (  @"Case 3"  )  ;
						// ClassifyPage returns 2 only when the current page has no barcode and the
						// next page has one, so the pair is named after nextCriticalBarcode.
						if  ( criticalBarcode  ==  null )
						{
							splitModel . PageNumbers . AddRange (  new  Collection <  int >(  )
							{
								atPageNumber ,
								 atNextPageNumber
							}  )  ;

							var  newSplit = new  SplitCommandTableModel (   )  ;
							// Pulls in pages of other barcodes sharing the next page's text, with
							// a possible extra error part as in case 0.
							var  extraPages = CollectSameBarcodePages ( nextCriticalBarcode , barcodes , pageCount , ref  newSplit  )  ;
							if  ( newSplit . PageNumbers . Count  >  1 )
							{
								splitData . Add ( newSplit )  ;
							}
							splitModel . PageNumbers . AddRange (  extraPages )  ;


							splitModel . BarcodeText  =  nextCriticalBarcode . BarcodeString ;
							splitModel . IsErrorDocument  =  false ;
						}
						else
						{
							splitModel . PageNumbers . AddRange (  new  Collection <  int >(  )
							{
								atPageNumber
							}  )  ;
							splitModel . BarcodeText  =  criticalBarcode . BarcodeString ;
							splitModel . IsErrorDocument  =  false ;
							splitData . Add ( splitModel )  ;

							splitModel = new  SplitCommandTableModel  (  )  ;

							splitModel . PageNumbers . AddRange (  new  Collection <  int >(  )
							{
								atNextPageNumber
							}  )  ;
							splitModel . BarcodeText  =  nextCriticalBarcode . BarcodeString ;
							splitModel . IsErrorDocument  =  false ;

						}
						break ;
					case 3:
						// Both pages carry the same text here; only the current page goes into
						// this part, and the next page is classified again on the following
						// iteration.
						var  splitBarcode = barcodes . FirstOrDefault (  x  =>  x . Page  ==  atPageNumber )  ;

						if  ( splitBarcode  ==  null )
						{
							splitModel . BarcodeText  =  string . Empty ;
							splitModel . PageNumbers . Add ( atPageNumber )  ;
							splitModel . ErrorReason  =  ErrorReason . Document_Barcode_Not_Found ;
							splitModel . IsErrorDocument  =  true ;
						}
						else {
							splitModel . BarcodeText  =  splitBarcode . BarcodeString ;
							splitModel . PageNumbers . Add ( atPageNumber )  ;
							splitModel . IsErrorDocument  =  false ;
						}
						break ;
					}
					// Parts with no pages, such as those from result 4, are dropped.
					if  ( splitModel . PageNumbers . Any (  )  )
					   splitData . Add ( splitModel )  ;

				}

				Logger2 . Log (  "\n" )  ;

				// Reports the counts of error parts and regular parts, joined by string 12900.
				UiProgressReporter . Report (  Path . GetFileName (  queueData . FilePath  )  ,  1 , 0x7FD , splitData . Count ( x  =>  x . IsErrorDocument ) + StringTable . ReadString ( 12900 ) +  splitData . Count ( x  =>  !x . IsErrorDocument )  )  ;


				// Shifts every part back to one-based pages before output paths are assigned;
				// example: pair 0, 1 becomes 1, 2. The barcodes array keeps its zero-based pages.
				splitData . ForEach ( x => x . PageNumbers = x . PageNumbers . Select ( p => p + 1 ) . ToList ( ) ) ;
				for ( int  i  =  0 ;  i < splitData . Count ;  i  +=  1 )
				{
					var  data = splitData [ i ] ;
					// Error parts go to SaveImageWithPdfFirst with data itself, while regular
					// parts go to SaveBarcodedImage with processedSplit.
					if  ( data . IsErrorDocument )
					{
						if  ( data . PageNumbers . Count  >  0 )
						{
							Logger2 . Log (  "\n Split Data Found Against Page Number "  + data + @" Error Document, Seperating..."  )  ;
							data . ErrorReason  =  ErrorReason . Document_Barcode_Not_Found ;

							var  processedSplit = FileNameBuilder . AssignOutputPath ( queueData , data , true )  ;
							Console . WriteLine (  @"ProcessedSpilit"  + processedSplit  )  ;

							var  fileName = Path . GetFileName (  queueData . FilePath  )  ;
							var  componentHeader = 1 ;
							var  barcodeResult = 0x7F1 ;
							// Joins the output file name, the part's page count, its one-based
							// position and the total number of parts with string 12900.
							var  splitFileName  =  Path . GetFileName ( processedSplit . FullOutputPath ) + StringTable . ReadString ( 12900 ) + processedSplit . PageNumbers . Count + StringTable . ReadString ( 12900 ) + (i+1) + StringTable . ReadString ( 12900 ) + splitData . Count  ;

							UiProgressReporter . Report (  fileName ,  componentHeader ,  barcodeResult , splitFileName  )  ;
							OutputDispatcher . SaveImageWithPdfFirst (  queueData , data , barcodes )  ;
						}

						continue;
					}

					if  ( data . PageNumbers . Count  >  0 )
					{
						Logger2 . Log (  "\n Split Data Found Against Page Number "  + data + @" Regular Document, Seperating..."  )  ;
						var  processedSplit = FileNameBuilder . AssignOutputPath ( queueData , data , true )  ;
						Console . WriteLine (  @"ProcessedSpilit"  + processedSplit  )  ;
						var  fileName = Path . GetFileName (  queueData . FilePath  )  ;
						var  componentHeader = 1 ;
						var  barcodeResult = 0x7F8 ;
						var  splitFileName  =  Path . GetFileName ( processedSplit . FullOutputPath ) + StringTable . ReadString ( 12900 ) + processedSplit . PageNumbers . Count + StringTable . ReadString ( 12900 ) + (i+1) + StringTable . ReadString ( 12900 ) + splitData . Count  ;

						UiProgressReporter . Report (  fileName ,  componentHeader ,  barcodeResult , splitFileName  )  ;
						OutputDispatcher . SaveBarcodedImage (  queueData , processedSplit , barcodes )  ;
					}
				}

				// Builds one record per part in splitData order, parts with no pages included;
				// Result is true only for regular parts.
				var  dataTuples = new  List <  EATuple >(  )  ;
				foreach  ( var  d  in  splitData )
				{
					dataTuples . Add ( new  EATuple
					{
						Barcode  =  d . BarcodeText ,
						FilePath  =  d . FullOutputPath ,
						Result  =  d . IsErrorDocument  ==  false
					}  )  ;
				}

				DocumentFileOperations . ExportResults (  queueData.ConfigData , queueData . FilePath ,  dataTuples  )  ;

				// Here a failed delete is logged rather than thrown.
				try {
					if  ( ! File . Exists (  queueData . FilePath  )  )
					   return;
					File . Delete (  queueData . FilePath  )  ;
					Logger2 . Log (  StringTable . ReadString ( 14644 )  )  ;
				}
				catch  ( Exception  ex  )
				{
					Logger2 . Log (  @"Exception while deleting: "  + ex  )  ;
				}
		}
/// <summary>
/// Collects extra pages for every barcode that shares barcode's text, walking the matches in sorted
/// order. Each match adds its GetAdjacentPages pair while the neighbour page has no barcode or the
/// same text. The first match whose neighbour carries a different barcode adds only its own page,
/// fills remainingSplit as an error part for that neighbour, and ends the walk. A null barcode, or
/// a text found only once, yields an empty list and leaves remainingSplit untouched.
/// </summary>
internal  static  System . Collections . Generic . List <  int >CollectSameBarcodePages ( ContractsModels . CustomBarcode  barcode ,  ContractsModels . CustomBarcode [ ]  barcodes ,  int  pageCount ,  ref  SplitCommandTableModel  remainingSplit )
		{
			if  ( barcode  ==  null )
			{
				return  new  List <  int >(  )  ;
			}

			var  pageNumberList = new  List <  int >(  )  ;

			var  similarBarcodes = barcodes .  Where ( x  =>  x . BarcodeString  ==  barcode.BarcodeString )  . ToList (  )  ;
			if  ( similarBarcodes . Count  >  1 )
			{


				for ( int  i  =  0 ;  i < similarBarcodes . Count ;  i  +=  1 )
				{
					var  additionalBarcode = similarBarcodes [ i ] ;
					var  additionalPages = GetAdjacentPages ( additionalBarcode . Page , pageCount )  ;
					// The pair always holds two distinct pages, one equal to the barcode's page,
					// so Single finds the neighbour; example: page 4 gives pair 3, 4 and neighbour
					// 3, page 5 gives 5, 6 and neighbour 6.
					var  atPage = additionalPages . Single (  x  =>  x  !=  additionalBarcode . Page )  ;
					// The first barcode of the neighbour page, in comparer order.
					var  nextBarcode = barcodes . FirstOrDefault (  x  =>  x . Page  ==  atPage )  ;


					// Example: text A on pages 2 and 5 with B on page 1; if the page-2 match comes
					// first, its neighbour 1 has B, so the result is [2] and remainingSplit holds
					// page 1 with text B.
					if  ( nextBarcode  !=  null && nextBarcode . BarcodeString  !=  additionalBarcode . BarcodeString )
					{
						
						pageNumberList . Add ( additionalBarcode . Page )  ;

						remainingSplit . BarcodeText  =  nextBarcode . BarcodeString ;
						remainingSplit . PageNumbers . Add ( atPage )  ;
						remainingSplit . IsErrorDocument  =  true ;

						return  pageNumberList ;
					}
					else
					{
						pageNumberList . AddRange (  GetAdjacentPages ( additionalBarcode . Page , pageCount )  )  ;

					}
				}

				return  pageNumberList ;
			}

			return  new  List <  int >(  )  ;
		}
		/// <summary>
		/// Classifies the pair startPage and startPage + 1 by the first barcode on each page.
		/// Checks run in order: 4 when endPage exceeds pageCount, then 0 or 1 when the next page
		/// has no barcode, 2 when only the next page has one, 3 when both share the same text, and
		/// 0 otherwise.
		/// </summary>
		internal  static  int ClassifyPage ( int  startPage ,  ContractsModels . CustomBarcode [ ]  barcodes ,  int  pageCount )
		{
			int  endPage = (  startPage +1  )  ;
			var  nextCriticalBarcode = barcodes . FirstOrDefault (  x  =>  x . Page  ==  endPage )  ;
			var  criticalBarcode = barcodes . FirstOrDefault (  x  =>  x . Page  ==  startPage )  ;
			if  ( pageCount <  endPage )
			{
				return  4 ;
			}

			if  ( nextCriticalBarcode  ==  null )
			{
				// Example: startPage 0 gives 3300 % 6 == 0 and returns 0, startPage 1 gives 3301 %
				// 6 == 1 and returns 1; only multiples of 6 return 0.
				if  ( (   startPage +  3300  )  %  6  !=  0 )
				{
					return  1 ;
				}
				else
				{
					return  0 ;
				}

			}

			if  ( criticalBarcode  ==  null )
			{
				return  2 ;
			}

			if  ( criticalBarcode . BarcodeString  ==  nextCriticalBarcode . BarcodeString )
			{
				return  3 ;
			}

			return  0 ;
		}
		/// <summary>
		/// Returns the two-page pair containing page, pairing each odd page with the even page
		/// after it: an even page p gives p - 1, p and an odd page gives p, p + 1. Example: 4 gives
		/// 3, 4; 5 gives 5, 6; 0 gives -1, 0.
		/// </summary>
		internal  static  List <  int >GetAdjacentPages ( int  page ,  int  pageCount )
		{
			if  ( page % 2  ==  0 )
			{
				return  new  List <  int >
				{
					page - 1 ,
					page
				}  ;
			}

			return  new  List <  int >
			{
				page ,
				page + 1
			}  ;
		}
	}
}
