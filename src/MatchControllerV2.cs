/*
 * Finds and resolves same-colour runs on a match-three grid held by the grid controller, checks
 * whether any scoring move remains, and reshuffles plain integer boards for level editing.
 * LookForMatch checks the two lines through one changed piece. LookForMatchOnMap sweeps the whole
 * board in passes of falling priority: runs of five, then L and T shapes, then runs of four, then
 * runs of three. Between passes, claimed cells are nulled in a shared working grid so later passes
 * skip them. A qualifying match turns one piece into a special type, pulls or detonates the other
 * pieces toward it, spreads carpet across the match and hands the matched positions to the grid
 * controller for tile specials.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The grid-based methods read piecesGrid and levelGrid through GCv2, which has to be assigned in
/// the Inspector; the int-board and array helpers need no references.
/// </summary>
public class MatchControllerV2 : MonoBehaviour {

    /// <summary>
    /// Grid controller supplying piecesGrid, levelGrid, the move-into time mijTime, the list that
    /// collects positions for tile specials, and DestroyNormalAndBackgroundSpecials.
    /// </summary>
    [Header ("References")]
    [SerializeField]
    GridControllerV2 GCv2;
    /// <summary>
    /// Working grid for the board sweep. LookForMatchOnMap points it at GCv2.piecesGrid, and the
    /// OnMap helpers read it and null claimed cells in it, so those helpers must only run after
    /// that assignment.
    /// </summary>
    PieceControllerV2[,] piecesGridForFindingMatches;

    /// <summary>
    /// matchClip is played once per LookForMatch call that finds any match, at the volume of the
    /// AudioSource on the object tagged Sounds.
    /// </summary>
    [Header ("Audio")]
    [SerializeField]
    private AudioClip matchClip;

    /// <summary>
    /// Result of a line scan. piecesInMatch[k] and centerPiece[k] describe the same run, so the two
    /// lists are filled in step and stay the same length; empty lists mean no run met the
    /// threshold.
    /// </summary>
    [System.Serializable]
    public struct VHMatchReturn {
        public List<List<PieceControllerV2>> piecesInMatch;
        public List<PieceControllerV2> centerPiece;
    }

    /// <summary>
    /// Result of one L/T search: either the pieces of a single shape, with the corner or crossing
    /// piece as centerPiece, or an empty list with a null centerPiece.
    /// </summary>
    [System.Serializable]
    public struct LTMatchReturn {
        public List<PieceControllerV2> piecesInMatch;
        public PieceControllerV2 centerPiece;
    }

    void Start () { }

    /// <summary>
    /// Resolves matches running through a piece that has just changed place and returns the summed
    /// length of its two line matches. Each line scan yields either nothing or a run of at least
    /// three that includes the piece, so a piece in both runs is counted twice: a cross of 3 and 3
    /// covers five distinct pieces but returns 6. The x and y arguments fix which line is scanned;
    /// the start point along it comes from piece.position.
    /// </summary>
    public int LookForMatch (int x, int y, PieceControllerV2 piece) {
        List<PieceControllerV2> verticalMatch = LookForVerticalMatch (y, piece);
        List<PieceControllerV2> horizontalMatch = LookForHorizontalMatch (x, piece);
        bool pieceIsBomb = false;

        // Union drops the second entry of the changed piece, which both line scans include
        // whenever both found a run.
        List<PieceControllerV2> allMatchedJewelsSameAsChangedJewel =
            verticalMatch.Union (horizontalMatch).ToList ();

        if (allMatchedJewelsSameAsChangedJewel.Count > 0) {
            // Positions are queued and handed to the grid controller before any piece moves or is
            // destroyed, so every matched cell is covered.
            foreach (PieceControllerV2 item in allMatchedJewelsSameAsChangedJewel)
                GCv2.jewelsListsForTileSpecials.Add (item.position);

            GCv2.DestroyNormalAndBackgroundSpecials ();

        }

        //Full cross len line match
        if (verticalMatch.Count >= 3 && verticalMatch.Count < 5 &&
            horizontalMatch.Count >= 3 && horizontalMatch.Count < 5) {
            // Both runs are three or four long, so the piece sits on a cross and becomes an area
            // bomb. pieceIsBomb is read here, before SetType changes the piece's type.
            if (piece.IsJewelABomb ()) {
                pieceIsBomb = true;
            } else {
                pieceIsBomb = false;
            }

            piece.SetType ((int) PieceControllerV2.Type.Bomb_A, true, false);
            // In this branch carpet spreads over the whole union; the other branches spread it
            // over each line separately. Either way it only spreads when some matched tile already
            // has it.
            if (LookForCarpetInList (allMatchedJewelsSameAsChangedJewel)) {
                ChangeTilesWithCarpetInList (allMatchedJewelsSameAsChangedJewel);
            }
            // Other pieces either detonate as existing bombs, passing the changed piece so it is
            // spared, or slide into its position over mijTime. The changed piece itself is
            // destroyed, with false as the second argument, only when it was a bomb before SetType
            // and IsJewelABomb still holds after it.
            foreach (PieceControllerV2 piece1 in allMatchedJewelsSameAsChangedJewel) {
                if (piece1 != piece) {
                    if (piece1.IsJewelABomb ()) {
                        piece1.DestroyThisJewelExceptChangedJewel (piece,
                            true, true);
                    } else {
                        piece1.MoveIntoJewel (piece.position, GCv2.mijTime);
                    }
                } else {
                    if (piece1.IsJewelABomb () && pieceIsBomb == true) {
                        piece1.DestroyThisJewelExceptChangedJewel (piece,
                            false, true);
                    }
                }
            }

        } else if ((verticalMatch.Count == 4 || horizontalMatch.Count == 4) && verticalMatch.Count < 5 && horizontalMatch.Count < 5) {
            // Reached when one run is exactly four and neither exceeds four. Since each run is
            // empty or at least three long, the other run here is empty, because a 4 and a 3 would
            // have taken the cross branch.
            if (piece.IsJewelABomb ()) {
                pieceIsBomb = true;
            } else {
                pieceIsBomb = false;
            }

            if (LookForCarpetInList (verticalMatch)) {
                ChangeTilesWithCarpetInList (verticalMatch);
            }
            if (LookForCarpetInList (horizontalMatch)) {
                ChangeTilesWithCarpetInList (horizontalMatch);
            }

            // A four-long run from LookForHorizontalMatch, along the second grid index, gives
            // Bomb_H; a four-long run from LookForVerticalMatch gives Bomb_V.
            if (horizontalMatch.Count == 4) {
                piece.SetType ((int) PieceControllerV2.Type.Bomb_H, true, false);
            } else { //Vertical Bomb
                piece.SetType ((int) PieceControllerV2.Type.Bomb_V, true, false);
            }
            foreach (PieceControllerV2 piece1 in allMatchedJewelsSameAsChangedJewel) {
                if (piece1 != piece) {
                    if (piece1.IsJewelABomb ()) {
                        piece1.DestroyThisJewelExceptChangedJewel (piece,
                            true, true);
                    } else {
                        piece1.MoveIntoJewel (piece.position, GCv2.mijTime);
                    }
                } else {
                    if (piece1.IsJewelABomb () && pieceIsBomb == true) {
                        piece1.DestroyThisJewelExceptChangedJewel (piece,
                            false, true);
                    }
                }
            }

        } else if (verticalMatch.Count > 4 || horizontalMatch.Count > 4) {
            // Any run of five or more makes a colour bomb, even when the other run also matched;
            // for example 5 and 3 lands here, not in the cross branch.
            if (piece.IsJewelABomb ()) {
                pieceIsBomb = true;
            } else {
                pieceIsBomb = false;
            }

            if (LookForCarpetInList (verticalMatch)) {
                ChangeTilesWithCarpetInList (verticalMatch);
            }
            if (LookForCarpetInList (horizontalMatch)) {
                ChangeTilesWithCarpetInList (horizontalMatch);
            }
            piece.SetType ((int) PieceControllerV2.Type.ColorBomb, true, false);
            foreach (PieceControllerV2 piece1 in allMatchedJewelsSameAsChangedJewel) {
                if (piece1 != piece) {
                    if (piece1.IsJewelABomb ()) {
                        piece1.DestroyThisJewelExceptChangedJewel (piece,
                            true, true);
                    } else {
                        piece1.MoveIntoJewel (piece.position, GCv2.mijTime);
                    }
                } else {
                    if (piece1.IsJewelABomb () && pieceIsBomb == true) {
                        piece1.DestroyThisJewelExceptChangedJewel (piece,
                            false, true);
                    }
                }
            }

        } else {
            // Plain three-run: no special is made and every piece in the union, the changed one
            // included, is destroyed with no piece spared. With no match at all both lists are
            // empty and this branch does nothing.
            if (LookForCarpetInList (verticalMatch)) {
                ChangeTilesWithCarpetInList (verticalMatch);
            }
            if (LookForCarpetInList (horizontalMatch)) {
                ChangeTilesWithCarpetInList (horizontalMatch);
            }

            foreach (PieceControllerV2 piece1 in allMatchedJewelsSameAsChangedJewel) {
                piece1.DestroyThisJewelExceptChangedJewel (null, true, true);
            }

        }
        //Sound
        if (allMatchedJewelsSameAsChangedJewel.Count > 0) {
            // The Sounds object is looked up by tag on every call that found a match.
            AudioSource sources = GameObject.FindGameObjectWithTag ("Sounds").GetComponent<AudioSource> ();
            sources.PlayOneShot (matchClip, sources.volume);
        }

        return (verticalMatch.Count + horizontalMatch.Count);
    }

    /// <summary>
    /// Collects the contiguous run of the piece's colour along the first grid index in column y. It
    /// walks up from piece.position.x and then down from it, stopping each way at an empty cell or
    /// a different colour. Both walks start on the piece's own cell, and Contains keeps pieces from
    /// being listed twice. Fewer than three pieces clears the list, so callers get either nothing
    /// or a run of at least three with the piece first.
    /// </summary>
    List<PieceControllerV2> LookForVerticalMatch (int y, PieceControllerV2 piece) {
        // Reads GCv2.piecesGrid directly, not the sweep's working grid, so nothing here is nulled.
        PieceControllerV2[, ] localPiecesGrid = GCv2.piecesGrid;
        List<PieceControllerV2> pieces = new List<PieceControllerV2> ();
        if (piece == null)
            return pieces;
        pieces.Add (piece);
        // Example: piece at x=2 in a column reading red, red, red, blue for x=0..3. The upward
        // walk skips the piece itself and stops at blue on x=3; the downward walk adds x=1 and
        // x=0, giving three pieces.
        for (int j = piece.position.x; j < localPiecesGrid.GetLength (0); j++) {
            if (localPiecesGrid[j, y] != null) {
                if (localPiecesGrid[j, y].color == piece.color) {
                    if (!pieces.Contains (localPiecesGrid[j, y]))
                        pieces.Add (localPiecesGrid[j, y]);
                } else {
                    break;
                }
            } else {
                break;
            }
        }

        for (int i = piece.position.x; i >= 0; i--) {
            if (localPiecesGrid[i, y] != null) {
                if (localPiecesGrid[i, y].color == piece.color) {
                    if (!pieces.Contains (localPiecesGrid[i, y]))
                        pieces.Add (localPiecesGrid[i, y]);
                } else {
                    break;
                }
            } else {
                break;
            }
        }

        if (pieces.Count < 3)
            pieces.Clear ();
        return pieces;
    }

    /// <summary>
    /// Same as LookForVerticalMatch, but along the second grid index in row x, starting from
    /// piece.position.y.
    /// </summary>
    List<PieceControllerV2> LookForHorizontalMatch (int x, PieceControllerV2 piece) {
        PieceControllerV2[, ] localPiecesGrid = GCv2.piecesGrid;
        List<PieceControllerV2> pieces = new List<PieceControllerV2> ();
        if (piece == null)
            return pieces;

        pieces.Add (piece);
        for (int j = piece.position.y; j < localPiecesGrid.GetLength (1); j++) { //start not from the 0
            if (localPiecesGrid[x, j] != null) {
                if (localPiecesGrid[x, j].color == piece.color) {
                    if (!pieces.Contains (localPiecesGrid[x, j]))
                        pieces.Add (localPiecesGrid[x, j]);
                } else {
                    break;
                }
            } else {
                break;
            }
        }

        for (int i = piece.position.y; i >= 0; i--) {
            if (localPiecesGrid[x, i] != null) {
                if (localPiecesGrid[x, i].color == piece.color) {
                    if (!pieces.Contains (localPiecesGrid[x, i]))
                        pieces.Add (localPiecesGrid[x, i]);
                } else {
                    break;
                }
            } else {
                break;
            }
        }

        if (pieces.Count < 3)
            pieces.Clear ();
        return pieces;
    }

    /// <summary>
    /// Sweeps the whole board, resolves every match and returns the number of pieces consumed
    /// across all passes, centre pieces included. Pass order sets priority, and each helper nulls
    /// the cells it claims. A piece used by a higher pass is therefore not found again by a lower
    /// one, except centre pieces that became specials and pieces on foreground-special tiles.
    /// </summary>
    public int LookForMatchOnMap () {
        // This copies the array reference, not the cells, so the nulling done by the helpers also
        // empties those cells of GCv2.piecesGrid.
        piecesGridForFindingMatches = GCv2.piecesGrid;
        VHMatchReturn VMatch, HMatch;
        int numberOfPiece = 0;
        for (int i = 0; i < piecesGridForFindingMatches.GetLength (0); i++) {
            // Row sweep: i is the first grid index and the helper runs along the second; threshold
            // 5 accepts runs of five or more.
            HMatch = LookForHorizontalMatchOnMap (i, 5);
            for (int j = 0; j < HMatch.piecesInMatch.Count; j++) {
                numberOfPiece += HMatch.piecesInMatch[j].Count;
                foreach (PieceControllerV2 piece in HMatch.piecesInMatch[j])
                    GCv2.jewelsListsForTileSpecials.Add (piece.position);
                // Runs after this match's positions are queued and before any of its pieces move
                // or detonate.
                GCv2.DestroyNormalAndBackgroundSpecials ();
                //Add Special Piece
                HMatch.centerPiece[j].SetType ((int) PieceControllerV2.Type.ColorBomb, true, false);
                //look for Carpet event
                if (LookForCarpetInList (HMatch.piecesInMatch[j])) {
                    ChangeTilesWithCarpetInList (HMatch.piecesInMatch[j]);
                }
                foreach (PieceControllerV2 piece in HMatch.piecesInMatch[j]) {
                    //Vertical specials, dynamite ETC
                    if (piece != HMatch.centerPiece[j]) {
                        if (piece.IsJewelABomb ()) {
                            piece.DestroyThisJewelExceptChangedJewel (HMatch.centerPiece[j],
                                true, true);
                        } else {
                            // Non-bomb pieces slide into the centre, which has just become a
                            // colour bomb; existing bombs among them are detonated and the centre
                            // is spared.
                            piece.MoveIntoJewel (HMatch.centerPiece[j].position, GCv2.mijTime);
                        }
                    }
                }
            }
        }

        for (int i = 0; i < piecesGridForFindingMatches.GetLength (1); i++) {
            // Column sweep along the first grid index. It runs after all rows, so cells claimed by
            // a row are already empty here.
            VMatch = LookForVerticalMatchOnMap (i, 5);
            for (int j = 0; j < VMatch.piecesInMatch.Count; j++) {
                foreach (PieceControllerV2 piece in VMatch.piecesInMatch[j])
                    GCv2.jewelsListsForTileSpecials.Add (piece.position);
                GCv2.DestroyNormalAndBackgroundSpecials ();
                numberOfPiece += VMatch.piecesInMatch[j].Count;
                VMatch.centerPiece[j].SetType ((int) PieceControllerV2.Type.ColorBomb, true, false);
                if (LookForCarpetInList (VMatch.piecesInMatch[j])) {
                    ChangeTilesWithCarpetInList (VMatch.piecesInMatch[j]);
                }
                foreach (PieceControllerV2 piece in VMatch.piecesInMatch[j]) {
                    //Horizontal specials, dynamite ETC
                    if (piece != VMatch.centerPiece[j]) {
                        if (piece.IsJewelABomb ()) {
                            piece.DestroyThisJewelExceptChangedJewel (VMatch.centerPiece[j],
                                true, true);
                        } else {
                            piece.MoveIntoJewel (VMatch.centerPiece[j].position, GCv2.mijTime);
                        }
                    }
                }
            }
        }

        for (int i = 0; i < piecesGridForFindingMatches.GetLength (0); i++) {
            for (int j = 0; j < piecesGridForFindingMatches.GetLength (1); j++) {
                // Visits every cell of the working grid; cells already nulled by earlier passes
                // give an empty result. DestroyNormalAndBackgroundSpecials below runs for every
                // visited cell, even when nothing matched.
                LTMatchReturn LTMatch = LookForLTMatchOnMap (i, j, piecesGridForFindingMatches[i, j]);
                foreach (PieceControllerV2 piece in LTMatch.piecesInMatch)
                    GCv2.jewelsListsForTileSpecials.Add (piece.position);
                GCv2.DestroyNormalAndBackgroundSpecials ();
                if (LTMatch.piecesInMatch.Count > 0) {
                    numberOfPiece += LTMatch.piecesInMatch.Count;
                    // The corner or crossing piece becomes an area bomb, as in the cross case of
                    // LookForMatch.
                    LTMatch.centerPiece.SetType ((int) PieceControllerV2.Type.Bomb_A, true, false);

                    if (LookForCarpetInList (LTMatch.piecesInMatch)) {
                        ChangeTilesWithCarpetInList (LTMatch.piecesInMatch);
                    }
                    foreach (PieceControllerV2 piece in LTMatch.piecesInMatch) {
                        if (piece != LTMatch.centerPiece) {
                            if (piece.IsJewelABomb ()) {
                                piece.DestroyThisJewelExceptChangedJewel (LTMatch.centerPiece,
                                    true, true);
                            } else {
                                piece.MoveIntoJewel (LTMatch.centerPiece.position, GCv2.mijTime);
                            }
                        }
                    }

                }

            }
        }
        //Normal
        for (int i = 0; i < piecesGridForFindingMatches.GetLength (0); i++) {
            // Runs of at least four left after the earlier passes: along the second index they
            // give Bomb_V here, and along the first index Bomb_H in the next loop.
            HMatch = LookForHorizontalMatchOnMap (i, 4);
            for (int j = 0; j < HMatch.piecesInMatch.Count; j++) {
                foreach (PieceControllerV2 piece in HMatch.piecesInMatch[j])
                    GCv2.jewelsListsForTileSpecials.Add (piece.position);
                GCv2.DestroyNormalAndBackgroundSpecials ();
                numberOfPiece += HMatch.piecesInMatch[j].Count;
                HMatch.centerPiece[j].SetType ((int) PieceControllerV2.Type.Bomb_V, true, false);

                if (LookForCarpetInList (HMatch.piecesInMatch[j])) {
                    ChangeTilesWithCarpetInList (HMatch.piecesInMatch[j]);
                }
                foreach (PieceControllerV2 piece in HMatch.piecesInMatch[j]) {
                    if (piece != HMatch.centerPiece[j]) {
                        if (piece.IsJewelABomb ()) {
                            piece.DestroyThisJewelExceptChangedJewel (HMatch.centerPiece[j],
                                true, true);
                        } else {
                            piece.MoveIntoJewel (HMatch.centerPiece[j].position, GCv2.mijTime);
                        }
                    }
                }
            }
        }
        for (int i = 0; i < piecesGridForFindingMatches.GetLength (1); i++) {
            VMatch = LookForVerticalMatchOnMap (i, 4);
            for (int j = 0; j < VMatch.piecesInMatch.Count; j++) {
                foreach (PieceControllerV2 piece in VMatch.piecesInMatch[j])
                    GCv2.jewelsListsForTileSpecials.Add (piece.position);
                GCv2.DestroyNormalAndBackgroundSpecials ();
                numberOfPiece += VMatch.piecesInMatch[j].Count;
                if (LookForCarpetInList (VMatch.piecesInMatch[j])) {
                    ChangeTilesWithCarpetInList (VMatch.piecesInMatch[j]);
                }
                VMatch.centerPiece[j].SetType ((int) PieceControllerV2.Type.Bomb_H, true, false);
                foreach (PieceControllerV2 piece in VMatch.piecesInMatch[j]) {
                    if (piece != VMatch.centerPiece[j]) {
                        if (piece.IsJewelABomb ()) {
                            piece.DestroyThisJewelExceptChangedJewel (VMatch.centerPiece[j],
                                true, true);
                        } else {
                            piece.MoveIntoJewel (VMatch.centerPiece[j].position, GCv2.mijTime);
                        }
                    }
                }
            }
        }

        for (int i = 0; i < piecesGridForFindingMatches.GetLength (0); i++) {
            // Remaining runs of three are destroyed outright. Threshold 3 makes the helper null
            // every piece of the run, centre included, because no special is created.
            HMatch = LookForHorizontalMatchOnMap (i, 3);
            for (int j = 0; j < HMatch.piecesInMatch.Count; j++) {
                foreach (PieceControllerV2 piece in HMatch.piecesInMatch[j])
                    GCv2.jewelsListsForTileSpecials.Add (piece.position);
                GCv2.DestroyNormalAndBackgroundSpecials ();
                numberOfPiece += HMatch.piecesInMatch[j].Count;
                if (LookForCarpetInList (HMatch.piecesInMatch[j])) {
                    ChangeTilesWithCarpetInList (HMatch.piecesInMatch[j]);
                }

                foreach (PieceControllerV2 piece in HMatch.piecesInMatch[j]) {
                    piece.DestroyThisJewelExceptChangedJewel (null, true, true);
                }
            }
        }
        for (int i = 0; i < piecesGridForFindingMatches.GetLength (1); i++) {
            VMatch = LookForVerticalMatchOnMap (i, 3);
            for (int j = 0; j < VMatch.piecesInMatch.Count; j++) {
                foreach (PieceControllerV2 piece in VMatch.piecesInMatch[j])
                    GCv2.jewelsListsForTileSpecials.Add (piece.position);
                GCv2.DestroyNormalAndBackgroundSpecials ();
                numberOfPiece += VMatch.piecesInMatch[j].Count;
                if (LookForCarpetInList (VMatch.piecesInMatch[j])) {
                    ChangeTilesWithCarpetInList (VMatch.piecesInMatch[j]);
                }
                foreach (PieceControllerV2 piece in VMatch.piecesInMatch[j]) {
                    piece.DestroyThisJewelExceptChangedJewel (null, true, true);
                }
            }
        }
        GCv2.DestroyNormalAndBackgroundSpecials ();
        return numberOfPiece;
    }

    /// <summary>
    /// Splits column y of the working grid, read along the first index, into maximal same-colour
    /// groups and returns those at least needToBeMatch long, each with a centre piece. Empty cells
    /// end a group. A piece coloured None always sits in a group of one, since it can neither
    /// extend a group nor be extended.
    /// </summary>
    VHMatchReturn LookForVerticalMatchOnMap (int y, int needToBeMatch) {
        List<List<PieceControllerV2>> piecesInMatch = new List<List<PieceControllerV2>> ();
        int y2 = 0;
        piecesInMatch.Add (new List<PieceControllerV2> ());
        piecesInMatch[y2] = new List<PieceControllerV2> ();
        int lastPos = 0;

        // Seeds the first group with the first non-empty cell. The main loop restarts at that
        // index, and Contains stops the seed being added twice.
        for (int i = 0; i < piecesGridForFindingMatches.GetLength (0); i++) {
            if (piecesGridForFindingMatches[i, y] != null) {
                piecesInMatch[y2].Add (piecesGridForFindingMatches[i, y]);
                lastPos = i;
                break;
            }
        }

        // Example: red, red, empty, red, red, red, blue yields groups [red, red], [red, red, red]
        // and [blue]; with threshold 3 only the middle group is returned.
        for (int i = lastPos; i < piecesGridForFindingMatches.GetLength (0); i++) {
            if (piecesGridForFindingMatches[i, y] != null && piecesInMatch[y2].Count > 0 &&
                piecesGridForFindingMatches[i, y].color == piecesInMatch[y2][0].color &&
                piecesGridForFindingMatches[i, y].color != PieceControllerV2.Color.None) {

                if (!(piecesInMatch[y2].Contains (piecesGridForFindingMatches[i, y])))
                    piecesInMatch[y2].Add (piecesGridForFindingMatches[i, y]);
                continue;

            }
            // The run has ended at an empty cell or a colour change, so a new group is opened and
            // the current cell, if any, starts it. After an empty cell the fresh group stays empty
            // until the next piece, because the match test needs a first piece to compare with.
            if (piecesInMatch[y2].Count > 0) {
                piecesInMatch.Add (new List<PieceControllerV2> ());
                y2++;
            }
            if (piecesGridForFindingMatches[i, y] != null) {
                piecesInMatch[y2].Add (piecesGridForFindingMatches[i, y]);
            }
        }

        //Kontrol
        VHMatchReturn returnMatch;
        returnMatch.piecesInMatch = new List<List<PieceControllerV2>> ();
        returnMatch.centerPiece = new List<PieceControllerV2> ();
        // match indexes the last entry added to returnMatch, keeping piecesInMatch and centerPiece
        // aligned while short groups are skipped.
        int match = -1;
        for (int i = 0; i < piecesInMatch.Count; i++) {
            if (piecesInMatch[i].Count < needToBeMatch) {
                piecesInMatch[i].Clear ();
                continue;
            }
            // Mathf.RoundToInt rounds halves to the even integer. 5 pieces give 2.5, so index 2,
            // the middle. 4 give index 2, 6 give index 3, 7 give 3.5, so index 4, and 3 give 1.5,
            // so index 2, the last piece.
            int pos = Mathf.RoundToInt (piecesInMatch[i].Count / 2f);
            returnMatch.piecesInMatch.Add (piecesInMatch[i]);
            returnMatch.centerPiece.Add (piecesInMatch[i][pos]);
            match++;
            foreach (PieceControllerV2 piece in returnMatch.piecesInMatch[match]) {
                // With threshold 3 every piece, centre included, leaves the working grid. With
                // higher thresholds the centre stays, so later passes still find the new special.
                // Pieces on foreground-special tiles also stay and can be matched again.
                if (needToBeMatch <= 3 || piece != returnMatch.centerPiece[match]) {
                    //Look For Foreground Specials
                    if (!GCv2.levelGrid[piece.position.x,
                        piece.position.y].IsForegroundSpecial ()) {
                        piecesGridForFindingMatches[piece.position.x, piece.position.y] = null;
                    }
                }
            }
        }

        return returnMatch;
    }
    /// <summary>
    /// Same grouping as LookForVerticalMatchOnMap, run along the second index of row x.
    /// </summary>
    VHMatchReturn LookForHorizontalMatchOnMap (int x, int needToBeMatch) {
        List<List<PieceControllerV2>> piecesInMatch = new List<List<PieceControllerV2>> ();
        int y2 = 0;
        piecesInMatch.Add (new List<PieceControllerV2> ());
        piecesInMatch[y2] = new List<PieceControllerV2> ();
        int lastPos = 0;

        for (int i = 0; i < piecesGridForFindingMatches.GetLength (1); i++) {

            if (piecesGridForFindingMatches[x, i] != null) {
                piecesInMatch[y2].Add (piecesGridForFindingMatches[x, i]);
                lastPos = i;
                break;
            }
        }

        for (int i = lastPos; i < piecesGridForFindingMatches.GetLength (1); i++) {
            if (piecesGridForFindingMatches[x, i] != null && piecesInMatch[y2].Count > 0 &&
                piecesGridForFindingMatches[x, i].color == piecesInMatch[y2][0].color &&
                piecesGridForFindingMatches[x, i].color != PieceControllerV2.Color.None) {
                if (!(piecesInMatch[y2].Contains (piecesGridForFindingMatches[x, i])))
                    piecesInMatch[y2].Add (piecesGridForFindingMatches[x, i]);
                continue;

            }
            if (piecesInMatch[y2].Count > 0) {
                piecesInMatch.Add (new List<PieceControllerV2> ());
                y2++;
            }
            if (piecesGridForFindingMatches[x, i] != null) {
                piecesInMatch[y2].Add (piecesGridForFindingMatches[x, i]);
            }
        }
        //Kontrol
        VHMatchReturn returnMatch;
        returnMatch.piecesInMatch = new List<List<PieceControllerV2>> ();
        returnMatch.centerPiece = new List<PieceControllerV2> ();
        int match = -1;
        for (int i = 0; i < piecesInMatch.Count; i++) {
            if (piecesInMatch[i].Count < needToBeMatch) {
                piecesInMatch[i].Clear ();
                continue;
            }
            int pos = Mathf.RoundToInt (piecesInMatch[i].Count / 2f);
            returnMatch.piecesInMatch.Add (piecesInMatch[i]);
            returnMatch.centerPiece.Add (piecesInMatch[i][pos]);
            match++;
            foreach (PieceControllerV2 piece in returnMatch.piecesInMatch[match]) {
                if (needToBeMatch <= 3 || piece != returnMatch.centerPiece[match]) {
                    //Don't look for foreground specials
                    if (!GCv2.levelGrid[piece.position.x,
                        piece.position.y].IsForegroundSpecial ()) {
                        piecesGridForFindingMatches[piece.position.x, piece.position.y] = null;
                    }
                }
            }
        }

        return returnMatch;
    }

    /// <summary>
    /// Looks for an L or T shape through the piece at (x, y). The first line is the contiguous
    /// same-colour run along the second index on both sides of (x, y) and must hold at least three
    /// pieces. Each of its pieces, in order, is tried as the crossing point, and the first with at
    /// least two same-colour neighbours along the first index wins. All pieces are returned with
    /// that crossing piece as centre, and all but the centre are nulled in the working grid unless
    /// they sit on a foreground-special tile.
    /// </summary>
    LTMatchReturn LookForLTMatchOnMap (int x, int y, PieceControllerV2 piece) {
        List<PieceControllerV2> piecesV = new List<PieceControllerV2> ();
        LTMatchReturn returnMatch;
        returnMatch.centerPiece = null;
        returnMatch.piecesInMatch = new List<PieceControllerV2> ();

        if (piece == null)
            return returnMatch;
        piecesV.Add (piece);

        // Walks down from y, then up from y, stopping at an empty cell or another colour. None is
        // not excluded here, but the crossing check rejects None, so a None piece never yields a
        // shape.
        for (int j = y - 1; j >= 0; j--) {
            if (piecesGridForFindingMatches[x, j] != null) {
                if (piecesGridForFindingMatches[x, j].color == piece.color) {
                    if (!piecesV.Contains (piecesGridForFindingMatches[x, j]))
                        piecesV.Add (piecesGridForFindingMatches[x, j]);
                    continue;
                }
            }
            break;
        }

        for (int j = y + 1; j < piecesGridForFindingMatches.GetLength (1); j++) {
            if (piecesGridForFindingMatches[x, j] != null) {
                if (piecesGridForFindingMatches[x, j].color == piece.color) {
                    if (!piecesV.Contains (piecesGridForFindingMatches[x, j]))
                        piecesV.Add (piecesGridForFindingMatches[x, j]);
                    continue;
                }
            }
            break;
        }

        if (piecesV.Count < 3) {
            return returnMatch;
        }

        // Example: (2,1), (2,2), (2,3), (3,3) and (4,3) share a colour and their other neighbours
        // differ. Scanning from (2,1) gives piecesV of three; (2,1) and (2,2) find no crossing
        // neighbours, while (2,3) finds two, so it is the centre of a five-piece L.
        foreach (PieceControllerV2 piece1 in piecesV) {
            List<PieceControllerV2> piecesH = new List<PieceControllerV2> ();
            for (int j = piece1.position.x - 1; j >= 0; j--) {
                if (piecesGridForFindingMatches[j, piece1.position.y] != null) {
                    if (piecesGridForFindingMatches[j, piece1.position.y].color == piece.color &&
                        piecesGridForFindingMatches[j, piece1.position.y].color != PieceControllerV2.Color.None) {
                        if (!piecesH.Contains (piecesGridForFindingMatches[j, piece1.position.y]))
                            piecesH.Add (piecesGridForFindingMatches[j, piece1.position.y]);
                        continue;
                    }
                }
                break;
            }

            for (int j = piece1.position.x + 1; j < piecesGridForFindingMatches.GetLength (0); j++) {
                if (piecesGridForFindingMatches[j, piece1.position.y] != null) {
                    if (piecesGridForFindingMatches[j, piece1.position.y].color == piece.color &&
                        piecesGridForFindingMatches[j, piece1.position.y].color != PieceControllerV2.Color.None) {
                        if (!piecesH.Contains (piecesGridForFindingMatches[j, piece1.position.y]))
                            piecesH.Add (piecesGridForFindingMatches[j, piece1.position.y]);
                        continue;
                    }
                }
                break;
            }

            // piecesH excludes piece1, so more than one entry means a crossing line of at least
            // three with piece1. The method returns right after piecesV is extended, before the
            // outer foreach over piecesV advances; a List enumerator throws
            // InvalidOperationException on MoveNext once its list has changed.
            if (piecesH.Count > 1) {
                foreach (PieceControllerV2 piece2 in piecesH) {
                    piecesV.Add (piece2);
                }
                returnMatch.centerPiece = piece1;
                foreach (PieceControllerV2 piece2 in piecesV) {
                    returnMatch.piecesInMatch.Add (piece2);
                    if (piece2 != piece1) {
                        //DelPreviousMatchPosions
                        //Don't look for foreground specials
                        if (!GCv2.levelGrid[piece2.position.x,
                            piece2.position.y].IsForegroundSpecial ()) {
                            piecesGridForFindingMatches[piece2.position.x, piece2.position.y] = null;
                        }
                    }
                }
                return returnMatch;
            }
        }
        // No piece of the first line has a crossing run, so the result is empty with a null
        // centre; LookForMatchOnMap tests piecesInMatch.Count before it uses centerPiece.
        returnMatch.centerPiece = null;
        returnMatch.piecesInMatch = new List<PieceControllerV2> ();
        return returnMatch;
    }

    //Level Editor
    public int[, ] LookAtMatchAndChangeItOnBoard (int[, ] board) {
        // Breaks up every three-in-a-row on an editor board of codes, where 0 means no jewel. Each
        // round swaps the first cell of the found triple with a random occupied cell and checks
        // the whole board again, since a swap can create a new triple elsewhere. The board is
        // changed in place and the same array is returned.
        int[] match = isMatch3Board (board);
        while (match.Length != 0) {
            board = ChangePiecesOnBoard (match, board);
            match = isMatch3Board (board);
        }
        return board;
    }

    /// <summary>
    /// Returns the first cell of the first three equal non-zero codes in a row, or an empty array
    /// when there is none. It scans along the second index for each row first, then along the first
    /// index for each column. For example, a row reading 4, 4, 4 from j=2 returns {i, 2}. pos is
    /// scratch reused for every window.
    /// </summary>
    public int[] isMatch3Board (int[, ] board) {

        int[] pos = new int[3];

        for (int i = 0; i < board.GetLength (0); i++) {
            for (int j = 0; j < board.GetLength (1); j++) {
                // Stops the row once a window of three would pass the edge.
                if (j + 2 >= board.GetLength (1))
                    break;
                pos[0] = board[i, j];
                pos[1] = board[i, j + 1];
                pos[2] = board[i, j + 2];
                if (pos[0] != 0 && pos[0] == pos[1] && pos[1] == pos[2]) {
                    return new int[2] { i, j };
                }

            }
        }

        for (int j = 0; j < board.GetLength (1); j++) {
            for (int i = 0; i < board.GetLength (0); i++) {
                if (i + 2 >= board.GetLength (0))
                    break;
                pos[0] = board[i, j];
                pos[1] = board[i + 1, j];
                pos[2] = board[i + 2, j];
                if (pos[0] != 0 && pos[0] == pos[1] && pos[1] == pos[2]) {
                    return new int[2] { i, j };
                }

            }
        }
        return new int[0];
    }

    /// <summary>
    /// Draws random cells, recursing on each miss, until one holds a non-zero code, and returns its
    /// coordinates. Random.Range with ints excludes the upper bound, so every draw is in range.
    /// </summary>
    int[] GetRandomJewels (int[, ] board) {
        int x = Random.Range (0, board.GetLength (0));
        int y = Random.Range (0, board.GetLength (1));
        if (board[x, y] != 0) {
            return new int[2] { x, y };
        }
        return GetRandomJewels (board);
    }

    /// <summary>
    /// Picks a random swap partner for the cell given in piece. It draws again by recursion when
    /// the draw is that same cell, an empty cell or a cell holding 21, then swaps the two codes in
    /// place.
    /// </summary>
    int[, ] ChangePiecesOnBoard (int[] piece, int[, ] board) {
        int x = Random.Range (0, board.GetLength (0));
        int y = Random.Range (0, board.GetLength (1));
        if ((x == piece[0] && y == piece[1]) || board[x, y] == 0 || board[x, y] == 21) {
            return ChangePiecesOnBoard (piece, board);
        }

        int tempo = board[piece[0], piece[1]];
        board[piece[0], piece[1]] = board[x, y];
        board[x, y] = tempo;
        return board;
    }

    /// <summary>
    /// Returns the first piece, scanning the first index and then the second, that could take part
    /// in a scoring move, or null if none. Empty cells, Dropper pieces and pieces on
    /// foreground-special tiles are skipped. A colour bomb counts at once, as does a bomb beside
    /// another bomb along either index. Otherwise sixteen three-piece patterns are checked, four
    /// for each neighbouring tile the piece could move to.
    /// </summary>
    public PieceControllerV2 isAnyMatch (PieceControllerV2[, ] jewels) {

        PieceControllerV2[] aroundTop = new PieceControllerV2[2],
        aroundDown = new PieceControllerV2[2],
        aroundLeft = new PieceControllerV2[2],
        aroundRight = new PieceControllerV2[2];
        PieceControllerV2[] cornersLeftTop = new PieceControllerV2[3],
        cornersRightTop = new PieceControllerV2[3],
        cornersLeftDown = new PieceControllerV2[3],
        cornersRightDown = new PieceControllerV2[3];

        for (int i = 0; i < jewels.GetLength (0); i++) {
            for (int j = 0; j < jewels.GetLength (1); j++) {
                PieceControllerV2 piece = GetJewelFromArray (jewels, i, j);
                // Offsets are relative to (i, j), and GetJewelFromArray gives null outside the
                // grid, so patterns near the edge simply fail. Each corners array holds the
                // diagonal neighbour at [0] and, at [1] and [2], the cells that line up with it
                // beside the piece's possible new spot.
                cornersLeftTop[0] = GetJewelFromArray (jewels, i - 1, j - 1);
                cornersLeftTop[1] = GetJewelFromArray (jewels, i - 1, j - 2);
                cornersLeftTop[2] = GetJewelFromArray (jewels, i - 2, j - 1);

                cornersRightTop[0] = GetJewelFromArray (jewels, i - 1, j + 1);
                cornersRightTop[1] = GetJewelFromArray (jewels, i - 1, j + 2);
                cornersRightTop[2] = GetJewelFromArray (jewels, i - 2, j + 1);

                cornersLeftDown[0] = GetJewelFromArray (jewels, i + 1, j - 1);
                cornersLeftDown[1] = GetJewelFromArray (jewels, i + 1, j - 2);
                cornersLeftDown[2] = GetJewelFromArray (jewels, i + 2, j - 1);

                cornersRightDown[0] = GetJewelFromArray (jewels, i + 1, j + 1);
                cornersRightDown[1] = GetJewelFromArray (jewels, i + 1, j + 2);
                cornersRightDown[2] = GetJewelFromArray (jewels, i + 2, j + 1);

                aroundTop[0] = GetJewelFromArray (jewels, i - 2, j);
                aroundTop[1] = GetJewelFromArray (jewels, i - 3, j);

                aroundDown[0] = GetJewelFromArray (jewels, i + 2, j);
                aroundDown[1] = GetJewelFromArray (jewels, i + 3, j);

                aroundLeft[0] = GetJewelFromArray (jewels, i, j - 2);
                aroundLeft[1] = GetJewelFromArray (jewels, i, j - 3);

                aroundRight[0] = GetJewelFromArray (jewels, i, j + 2);
                aroundRight[1] = GetJewelFromArray (jewels, i, j + 3);

                //Jewels Must Not Lock
                if (piece != null && piece.type != PieceControllerV2.Type.Dropper &&
                    !GCv2.levelGrid[piece.position.x, piece.position.y].IsForegroundSpecial ()) {
                    if (piece.type == PieceControllerV2.Type.ColorBomb) { //Return if change with color bomb
                        return piece;
                    }

                    if (piece.IsJewelABomb ()) {
                        if ((GetJewelFromArray (jewels, i, j + 1) != null &&
                                GetJewelFromArray (jewels, i, j + 1).IsJewelABomb ()) ||
                            (GetJewelFromArray (jewels, i, j - 1) != null &&
                                GetJewelFromArray (jewels, i, j - 1).IsJewelABomb ()) ||
                            (GetJewelFromArray (jewels, i + 1, j) != null &&
                                GetJewelFromArray (jewels, i + 1, j).IsJewelABomb ()) ||
                            (GetJewelFromArray (jewels, i - 1, j) != null &&
                                GetJewelFromArray (jewels, i - 1, j).IsJewelABomb ())) {
                            return piece;
                        }
                    }
                    // Each check pairs the piece with two others that would form a line of three
                    // if the piece moved onto the tile passed in. For a move to (i-1, j) the
                    // partners are (i-1, j-1) and (i-1, j-2), (i-1, j-1) and (i-1, j+1), (i-1,
                    // j+1) and (i-1, j+2), or (i-2, j) and (i-3, j).
                    if (MatchArrayWithMustPlayableTile (new PieceControllerV2[] { piece, cornersLeftTop[0], cornersLeftTop[1] },
                            GetTileFromArray (i - 1, j)) ||
                        MatchArrayWithMustPlayableTile (new PieceControllerV2[] { piece, cornersLeftTop[0], cornersRightTop[0] },
                            GetTileFromArray (i - 1, j)) ||
                        MatchArrayWithMustPlayableTile (new PieceControllerV2[] { piece, cornersRightTop[0], cornersRightTop[1] },
                            GetTileFromArray (i - 1, j)) ||

                        MatchArrayWithMustPlayableTile (new PieceControllerV2[] { piece, cornersLeftDown[0], cornersLeftDown[1] },
                            GetTileFromArray (i + 1, j)) ||
                        MatchArrayWithMustPlayableTile (new PieceControllerV2[] { piece, cornersLeftDown[0], cornersRightDown[0] },
                            GetTileFromArray (i + 1, j)) ||
                        MatchArrayWithMustPlayableTile (new PieceControllerV2[] { piece, cornersRightDown[0], cornersRightDown[1] },
                            GetTileFromArray (i + 1, j)) ||

                        MatchArrayWithMustPlayableTile (new PieceControllerV2[] { piece, cornersLeftTop[2], cornersLeftTop[0] },
                            GetTileFromArray (i, j - 1)) ||
                        MatchArrayWithMustPlayableTile (new PieceControllerV2[] { piece, cornersLeftTop[0], cornersLeftDown[0] },
                            GetTileFromArray (i, j - 1)) ||
                        MatchArrayWithMustPlayableTile (new PieceControllerV2[] { piece, cornersLeftDown[0], cornersLeftDown[2] },
                            GetTileFromArray (i, j - 1)) ||

                        MatchArrayWithMustPlayableTile (new PieceControllerV2[] { piece, cornersRightTop[2], cornersRightTop[0] },
                            GetTileFromArray (i, j + 1)) ||
                        MatchArrayWithMustPlayableTile (new PieceControllerV2[] { piece, cornersRightTop[0], cornersRightDown[0] },
                            GetTileFromArray (i, j + 1)) ||
                        MatchArrayWithMustPlayableTile (new PieceControllerV2[] { piece, cornersRightDown[0], cornersRightDown[2] },
                            GetTileFromArray (i, j + 1)) ||

                        MatchArrayWithMustPlayableTile (new PieceControllerV2[] { piece, aroundTop[0], aroundTop[1] },
                            GetTileFromArray (i - 1, j)) ||
                        MatchArrayWithMustPlayableTile (new PieceControllerV2[] { piece, aroundDown[0], aroundDown[1] },
                            GetTileFromArray (i + 1, j)) ||
                        MatchArrayWithMustPlayableTile (new PieceControllerV2[] { piece, aroundLeft[0], aroundLeft[1] },
                            GetTileFromArray (i, j - 1)) ||
                        MatchArrayWithMustPlayableTile (new PieceControllerV2[] { piece, aroundRight[0], aroundRight[1] },
                            GetTileFromArray (i, j + 1))
                    ) {

                        return piece;
                    }
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Bounds-checked read: out-of-range coordinates give null instead of throwing.
    /// </summary>
    PieceControllerV2 GetJewelFromArray (PieceControllerV2[, ] jewelArray, int x, int y) {
        if (x < 0 || y < 0 || x >= jewelArray.GetLength (0) || y >= jewelArray.GetLength (1)) {
            return null;
        } else {
            return jewelArray[x, y];
        }
    }
    /// <summary>
    /// Same bounds check against GCv2.levelGrid, so edge moves pass a null tile and are rejected.
    /// </summary>
    TileInfoV2 GetTileFromArray (int x, int y) {
        if (x < 0 || y < 0 || x >= GCv2.levelGrid.GetLength (0) || y >= GCv2.levelGrid.GetLength (1)) {
            return null;
        } else {
            return GCv2.levelGrid[x, y];
        }
    }

    /// <summary>
    /// True only when the target tile exists, is playable and can be filled, and every piece in the
    /// array is non-null, shares the first piece's colour, and that colour is not None. A null or
    /// unplayable tile rejects the pattern before any piece is looked at.
    /// </summary>
    bool MatchArrayWithMustPlayableTile (PieceControllerV2[] piecesInMatch,
        TileInfoV2 mustBePlayable = null) {
        int counter = 0;
        if ((mustBePlayable == null) ||
            ((mustBePlayable != null) &&
                (!mustBePlayable.IsPlayable || !mustBePlayable.CanBeFilled))) {
            return false;
        }
        foreach (PieceControllerV2 piece in piecesInMatch) {
            if (piece == null || piece.color != piecesInMatch[0].color) {
                return false;
            }
            if (piece.color != PieceControllerV2.Color.None) {
                counter++;
            }
        }
        if (counter == piecesInMatch.Length) {
            return true;
        } else {
            return false;
        }
    }

    /// <summary>
    /// Reports whether any listed piece sits on a tile whose Back special is named Carpet; an empty
    /// list gives false. It scans the whole list rather than stopping at the first hit.
    /// </summary>
    bool LookForCarpetInList (List<PieceControllerV2> list) {
        bool carpetFound = false;
        foreach (PieceControllerV2 piece in list) {
            if (GCv2.levelGrid[piece.position.x,
                piece.position.y].IsSpecialByName ((int) TileInfoV2.DefaultSpecialType.Back, "Carpet")) {
                carpetFound = true;
            }
        }
        return carpetFound;
    }

    /// <summary>
    /// Adds the Carpet Back state to each listed piece's tile that lacks it, so carpet covers the
    /// whole match. Every caller in this class checks LookForCarpetInList first, so carpet only
    /// spreads from a match that already touches it.
    /// </summary>
    public void ChangeTilesWithCarpetInList (List<PieceControllerV2> list) {
        foreach (PieceControllerV2 piece in list) {
            if (!GCv2.levelGrid[piece.position.x,
                    piece.position.y].IsSpecialByName ((int) TileInfoV2.DefaultSpecialType.Back, "Carpet")) {
                GCv2.levelGrid[piece.position.x,
                    piece.position.y].AddStateTo ((int) TileInfoV2.DefaultSpecialType.Back, "Carpet");
            }
        }
    }
}
