/*
 * Holds a start offset and an end offset as longs, both zero until set; the setters accept any
 * values in either order.
 */
#pragma warning disable 1591

internal sealed class OffsetRange {
  private long startOffset;
  private long endOffset;

  public OffsetRange() {

  }

  //
  // Properties
  //
  internal long GetStartOffset() {
    return startOffset;
  }
  internal void SetStartOffset(long value) {
    startOffset = value;
  }

  internal long GetEndOffset() {
    return endOffset;
  }
  internal void SetEndOffset(long value) {
    endOffset = value;
  }
}
