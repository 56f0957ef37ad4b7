using System;
using System.Collections;

#pragma warning disable 1591

/// <summary>
/// Records common runs between target and source as hunks in matches, recursing on the unmatched
/// sides. GetDifferences then fills the gaps between them.
/// </summary>
internal sealed class DiffEngine {
  private ILineSource source;
  private ILineSource target;
  private ArrayList matches;
  private DiffMode mode;
  private DiffTable table;

  internal DiffEngine() {
    source = null;
    target = null;
    matches = null;
    table = null;
    mode = DiffMode.SHORTEST_MATCH;
  }

  /// <summary>
  /// Counts equal elements from both starts, stopping at the first mismatch or at count. Callers
  /// must keep both index ranges in bounds.
  /// </summary>
  private int CountCommon(int targetStart, int sourceStart, int count) {
    int matched;
    for (matched = 0; matched < count && target.GetAsChar(targetStart + matched).CompareTo(source.GetAsChar(sourceStart + matched)) == 0; matched++) {
    }
    return matched;
  }

  /// <summary>
  /// Finds where in source[searchBegin..searchEnd] the longest prefix of target[begin..end] starts.
  /// It stops once the remaining window cannot beat the best so far, and clears the tracker when
  /// nothing matches.
  /// </summary>
  private void FindLongestMatch(RangeTracker tracker, int begin, int end, int searchBegin, int searchEnd) {
    int wordLength = end - begin + 1;
    int matched = 0;
    int bestLength = 0;
    int bestPosition = -1;
    int window = 0;
    for (int position = searchBegin; position <= searchEnd; position++) {
      window = Math.Min(wordLength, searchEnd - position + 1);
      if (window <= bestLength) {
        break;
      }
      matched = CountCommon(begin, position, window);
      if (matched > bestLength) {
        bestPosition = position;
        bestLength = matched;
      }
      position += bestLength;
    }
    if (bestPosition == -1) {
      tracker.Clear();
      return;
    }
    tracker.SetRange(bestPosition, bestLength);
  }

  /// <summary>
  /// For each start in the target range, uses the cached match from table.GetByIndex and recomputes it
  /// only when Validate fails. The largest match is recorded, then both remaining sides are
  /// processed. SHORTEST_MATCH skips past every match, LONGEST_MATCH skips only past new bests, and
  /// any other mode tries every start.
  /// </summary>
  private void MatchRegion(int begin1, int end1, int begin2, int end2) {
    int largestCoveredWordPosition = -1;
    int largestCoveredWordSize = -1;
    int wordSize;
    int currentWordSize = 0;
    RangeTracker matchNode = null;
    RangeTracker largestMatchNode = null;
    for (wordSize = begin1; wordSize <= end1; wordSize++) {
      currentWordSize = end1 - wordSize + 1;
      if (currentWordSize <= largestCoveredWordSize) {
        break;
      }
      matchNode = table.GetByIndex(wordSize);
      if (!matchNode.Validate(begin2, end2, currentWordSize)) {
        FindLongestMatch(matchNode, wordSize, end1, begin2, end2);
      }
      if (matchNode.GetKind() == RangeKind.Match) {
        if (mode == DiffMode.SHORTEST_MATCH) {
          if (matchNode.GetSign() > largestCoveredWordSize) {
            largestCoveredWordPosition = wordSize;
            largestCoveredWordSize = matchNode.GetSign();
            largestMatchNode = matchNode;
          }
          //will never find larger match starting with this affix
          wordSize += matchNode.GetSign() - 1;
        } else if (mode == DiffMode.LONGEST_MATCH) {
          if (matchNode.GetSign() > largestCoveredWordSize) {
            largestCoveredWordPosition = wordSize;
            largestCoveredWordSize = matchNode.GetSign();
            largestMatchNode = matchNode;
            wordSize += matchNode.GetSign() - 1;
          }
        } else { //exhaustive
          if (matchNode.GetSign() > largestCoveredWordSize) {
            largestCoveredWordPosition = wordSize;
            largestCoveredWordSize = matchNode.GetSign();
            largestMatchNode = matchNode;
          }
        }
      }
    }
    if (largestCoveredWordPosition < 0) { //nothing matched
      return;
    }
    int matchedBkEndStartPosition = largestMatchNode.GetStart();
    matches.Add(DiffHunk.CreateNoChange(largestCoveredWordPosition, matchedBkEndStartPosition, largestCoveredWordSize));
    //if there is something left on the left hand side of the largestCoveredWordPosition,
    //or on the left hand side of the matchedBkEndStartPosition, go a level deeper
    if (begin1 < largestCoveredWordPosition && begin2 < matchedBkEndStartPosition) {
      MatchRegion(begin1, largestCoveredWordPosition - 1, begin2, matchedBkEndStartPosition - 1);
    }
    int frontWordRhsMatchedPosition = largestCoveredWordPosition + largestCoveredWordSize;
    int frontBkEndRhsMatchedPosition = matchedBkEndStartPosition + largestCoveredWordSize;
    //if there is something left on the right hand side of the match on both sides, go a level deeper
    if (end1 >= frontWordRhsMatchedPosition && end2 >= frontBkEndRhsMatchedPosition) {
      MatchRegion(frontWordRhsMatchedPosition, end1, frontBkEndRhsMatchedPosition, end2);
    }
  }

  internal double CompareWithMode(ILineSource startItem, ILineSource endItem, DiffMode howToSearch) {
    mode = howToSearch;
    return CompareSequences(startItem, endItem);
  }

  /// <summary>
  /// Returns the elapsed seconds. If either side is empty, no table is built and matches stays
  /// empty. GetDifferences relies on this having run first.
  /// </summary>
  internal double CompareSequences(ILineSource startItem, ILineSource endItem) {
    System.DateTime tempTime = System.DateTime.Now;
    this.source = startItem;
    this.target = endItem;
    this.matches = new ArrayList();
    int targetLength = target.Length();
    int sourceLength = source.Length();
    if (targetLength > 0 && sourceLength > 0) {
      table = new DiffTable(targetLength);
      MatchRegion(0, targetLength - 1, 0, sourceLength - 1);
    }
    return (System.DateTime.Now - tempTime).TotalSeconds;
  }

  /// <summary>
  /// The overlapping part of the two gaps becomes one paired hunk, and the excess becomes a
  /// one-sided hunk. For example, a target gap of 5 and a source gap of 3 give a paired hunk of 3
  /// plus a target-only hunk of 2. Returns true if anything was added.
  /// </summary>
  private bool AddGapHunks(ArrayList list, int wordStart, int wordEnd, int bkEndStart, int bkEndEnd) {
    bool added = false;
    int wordGap = wordEnd - wordStart;
    int bkEndGap = bkEndEnd - bkEndStart;
    int common = 0;
    if (wordGap > 0) { //there are uncovered word chars
      if (bkEndGap > 0) { //there are uncovered chars in source
        common = Math.Min(wordGap, bkEndGap);
        list.Add(DiffHunk.CreateReplace(wordStart, bkEndStart, common));
        if (wordGap > bkEndGap) {
          wordStart += common;
          list.Add(DiffHunk.CreateAddDestination(wordStart, wordGap - bkEndGap));
        } else if (bkEndGap > wordGap) {
          bkEndStart += common;
          list.Add(DiffHunk.CreateDeleteSource(bkEndStart, bkEndGap - wordGap));
        }
      } else { //there are no uncovered chars in source
        list.Add(DiffHunk.CreateAddDestination(wordStart, wordGap));
      }
      added = true;
    } else if (bkEndGap > 0) { //there are no uncovered chars in word
      list.Add(DiffHunk.CreateDeleteSource(bkEndStart, bkEndGap));
      added = true;
    }
    return added;
  }

  internal ArrayList GetDifferences() {
    ArrayList bufArrayList = new ArrayList();
    int wordLength = target.Length();
    int bkEndLength = source.Length();
    if (wordLength == 0) {
      if (bkEndLength > 0) {
        bufArrayList.Add(DiffHunk.CreateDeleteSource(0, bkEndLength));
      }
      return bufArrayList;
    }

    if (bkEndLength == 0) {
      bufArrayList.Add(DiffHunk.CreateAddDestination(0, wordLength));
      return bufArrayList;
    }

    // Sorting puts the hunks in order so each gap is measured from the end of the previous match.
    matches.Sort();

    int wordMatchOldEndPosition = 0;
    int bkEndMatchOldEndPosition = 0;
    DiffHunk previousRange = null;
    foreach (DiffHunk oneMatchedRange in matches) {
      if (!AddGapHunks(bufArrayList, wordMatchOldEndPosition, oneMatchedRange.GetDestinationIndex(),
        bkEndMatchOldEndPosition, oneMatchedRange.GetSourceIndex()) && previousRange != null) {
        //nothing lies between this match and the previous one, so join them
        previousRange.AddLength(oneMatchedRange.GetLength());
      } else {
        bufArrayList.Add(oneMatchedRange);
      }
      wordMatchOldEndPosition = oneMatchedRange.GetDestinationIndex() + oneMatchedRange.GetLength();
      bkEndMatchOldEndPosition = oneMatchedRange.GetSourceIndex() + oneMatchedRange.GetLength();
      previousRange = oneMatchedRange;
    }
    // Covers whatever follows the last match on either side.
    AddGapHunks(bufArrayList, wordMatchOldEndPosition, wordLength, bkEndMatchOldEndPosition, bkEndLength);
    return bufArrayList;
  }
}
