/*
 * Holds Inspector-assigned arrays of piece materials, board set and piece objects, two board
 * marker transforms and environment materials; it has no code of its own.
 */
using UnityEngine;

public class GameInit : MonoBehaviour {

    public Material[] mat_piece_white;
    public Material[] mat_piece_black;
    public Material[] mat_piece_gold_white;
    public Material[] mat_piece_gold_black;

    public GameObject[] boardSet;
    public GameObject[] boardSet_classic;


    public GameObject[] piece_Man;
    public GameObject[] piece_King;

    public Transform board_marker_a1;
    public Transform board_marker_a8;

    public Material[] env_grad;
}
