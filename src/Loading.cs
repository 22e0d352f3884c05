/*
 * Shows a loading object shortly after start and cycles an image through the first three sprites
 * of list on a repeating timer.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class Loading : MonoBehaviour
{

    public List<Sprite> list;//图片列表，在unity面板上赋值。

    void Start()
    {

        StartCoroutine(Startloading());//进来先显示Loading进度条。
    }

    IEnumerator Startloading()
    {
        // The object appears 0.1 s after Start, but sprite cycling in Update starts right away.
        yield return new WaitForSeconds(0.1f);
        loading.SetActive(true);//Loading进度条显示
    }

    public GameObject loading;
    public Image loadingT;
    float time = 0;
    private void Update()
    {
        // The cycle repeats about every 4.5 s: sprites 0, 1 and 2 show from 1.5 to 2 s, 2.5 to 3 s
        // and 3.5 to 4 s, and in the gaps the last sprite stays. list needs at least three
        // entries.
        time += Time.deltaTime;
        //数字换图
        if (time > 1.5 && time < 2f)
        {
            //图片换成1
            loadingT.sprite = list[0];
        }
        else if (time > 2.5 && time < 3f)
        {
            //图片换成2
            loadingT.sprite = list[1];
        }
        else if (time > 3.5 && time < 4f)
        {
            //图片换成3
            loadingT.sprite = list[2];
        }
        else if (time > 4.5)
        {
            time = 0;
        }
    }
}
