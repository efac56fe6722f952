/*
 * Shows the paged list of reviews for one drug inside a scroll view, with the user's own review
 * placed first. Rows are kept as data in reviewsList, which records each row's vertical position.
 * Only rows near the viewport get a cell object; cells leave the view by being parked off-screen
 * in a pool and are reused from it. show starts the first load, which resets paging and clears the
 * list. Scrolling recycles cells and asks the server for the next page near the bottom. Opening
 * comments or sending a review changes row heights, so recomputePositions lays every row out again
 * from the top.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Belbetra;

public class ReviewTab : MonoBehaviour
{
    public RectTransform rt;
    public ScrollRect scroll;
    public Text noOneReview;
    public Text sendBtnLabel;

    /// <summary>
    /// Set in show; every server call here uses its DrugId, so show must run before anything else.
    /// </summary>
    DrugFullData drugData;
    /// <summary>
    /// Zero-based page index sent to the server; a page holds up to 20 reviews.
    /// </summary>
    int page;
    bool itsLastPage;
    bool pageLoading;

    /// <summary>
    /// One entry per review row in display order; a cell's sortingIndex points into this list.
    /// </summary>
    List<ReviewCellData> reviewsList = new List<ReviewCellData>();
    /// <summary>
    /// Cells now placed in the content at their row's position.
    /// </summary>
    List<CellBase> reviewListCells = new List<CellBase>();
    /// <summary>
    /// Pool of parked cells; CreateReviewCell takes from it before creating new ones.
    /// </summary>
    List<CellBase> reviewListCellsDisActive = new List<CellBase>();

    /// <summary>
    /// The signed-in user's review for this drug, or null if none is known; it decides whether
    /// sending adds or updates.
    /// </summary>
    ReviewData myReview;

    DrugInfoWin drugInfoWin;

    public void show(DrugFullData _drugData, DrugInfoWin _drugInfoWin)
    {
        noOneReview.text = Localization.localize("str_there_is_no_any_review");
        sendBtnLabel.text = Localization.localize("str_send_review");

        drugInfoWin = _drugInfoWin;
        drugData = _drugData;

        loadReviews();
    }

    void loadReviews()
    {
        page = 0;
        itsLastPage = false;
        // The loader is pulled only in the server callbacks below, after the rows are added.
        Loader.Push();
        noOneReview.gameObject.SetActive(false);
        clearReviews();

        ServerConnector.getReviews(drugData.DrugId, page, (reviews) => {
            // A short page means the server has nothing beyond it, so no later page is asked for.
            if (reviews.Count < 20)
            {
                itsLastPage = true;
            }

            // Moves the user's own review to the front; the loop stops right after changing the
            // list, so it never goes on with a changed list.
            foreach (ReviewData rd in reviews)
            {
                if(rd.user_id == Saves.userId)
                {
                    reviews.Remove(rd);
                    myReview = rd;
                    Debug.Log("self review finded myReview.id = " + myReview.id);
                    reviews.Insert(0, rd);
                    break;
                }
            }

            if(myReview == null)
            {
                // The user's review was not in this page, so it is fetched on its own and put
                // first if it exists, before any rows are built.
                loadMyReview((_myReview) => {
                    if (myReview != null)
                    {
                        reviews.Insert(0, myReview);
                        sendBtnLabel.text = Localization.localize("str_update_review");
                    }
                    addReviews(reviews);
                    Loader.Pull();
                });
            }
            else
            {
                sendBtnLabel.text = Localization.localize("str_update_review");
                addReviews(reviews);
                Loader.Pull();
            }

            noOneReview.gameObject.SetActive(reviews.Count == 0);
        });
    }

    /// <summary>
    /// Parks every active cell off-screen at x between -1000 and -1200 and moves it to the pool;
    /// the row data is dropped as well.
    /// </summary>
    void clearReviews()
    {
        foreach (CellBase cb in reviewListCells)
        {
            reviewListCellsDisActive.Add(cb);
            cb.rt.anchoredPosition = new Vector2(-1000 - Utils.RandomValue(0, 200), - Utils.RandomValue(0, 200));
        }
        reviewListCells.Clear();
        reviewsList.Clear();
    }

    /// <summary>
    /// Appends rows below the existing ones. curY counts downward from the content top and posY
    /// stores it negated. With the last row at posY -300 and 150 high, the next row starts at curY
    /// 450 with posY -450. Cells are made only while the row starts within a viewport height of the
    /// top; scrolling creates the rest. The content height becomes the total plus 20.
    /// </summary>
    void addReviews(List<ReviewData> reviews)
    {
        float curY = 0f;
        int start = reviewsList.Count;
        if (reviewsList.Count > 0)
        {
            curY = -reviewsList[start - 1].posY + reviewsList[start - 1].getCellHeight();
        }

        for (int i = 0; i < reviews.Count; i++)
        {
            reviewsList.Add(new ReviewCellData(reviews[i], drugData.DrugId, -curY));

            if (Mathf.Abs(curY + 20f) < scroll.viewport.rect.height)
            {
                ReviewCell cell = CreateReviewCell();
                reviewListCells.Add(cell);
                setReviewData(cell, start + i);
            }

            curY += reviewsList[start + i].getCellHeight();
        }

        scroll.content.sizeDelta = new Vector2(scroll.content.sizeDelta.x, curY + 20f);
    }

    /// <summary>
    /// Re-lays all rows from the top, because opening or adding comments changes row heights. A row
    /// gets a cell only if it overlaps the visible band. With the content scrolled 400 down and a
    /// viewport 800 high, a row spanning 300 to 450 is shown, while a row starting at 1300 is not.
    /// </summary>
    void recomputePositions()
    {
        foreach (CellBase cb in reviewListCells)
        {
            reviewListCellsDisActive.Add(cb);
            cb.rt.anchoredPosition = new Vector2(-1000 - Utils.RandomValue(0, 200), - Utils.RandomValue(0, 200));
        }
        reviewListCells.Clear();

        float curY = 0f;
        for (int i = 0; i < reviewsList.Count; i++)
        {
            reviewsList[i].posY = -curY;

            if (curY - Mathf.Abs(scroll.content.anchoredPosition.y) < scroll.viewport.rect.height)
            {
                if (curY + reviewsList[i].getCellHeight() > Mathf.Abs(scroll.content.anchoredPosition.y))
                {
                    // A row gets back the cell that just showed it, so a tap handler holding that cell
                    // stays on its row.
                    ReviewCell cell = (ReviewCell)reviewListCellsDisActive.FindLast(cb => ((ReviewCell)cb).rcd == reviewsList[i]) ?? CreateReviewCell();
                    reviewListCellsDisActive.Remove(cell);
                    reviewListCells.Add(cell);
                    setReviewData(cell, i);
                }
            }

            curY += reviewsList[i].getCellHeight();
        }

        scroll.content.sizeDelta = new Vector2(scroll.content.sizeDelta.x, curY + 20f);
    }

    /// <summary>
    /// Reuses the oldest pooled cell when there is one; only an empty pool creates a new cell under
    /// the content.
    /// </summary>
    ReviewCell CreateReviewCell()
    {
        if(reviewListCellsDisActive.Count > 0)
        {
            ReviewCell cell = (ReviewCell)reviewListCellsDisActive[0];
            reviewListCellsDisActive.RemoveAt(0);
            return cell;
        }
        GameObject go = PrefabWorkController.Instantiate("Prefabs/elements/reviewCell");
        ReviewCell newCell = go.GetComponent<ReviewCell>();
        go.transform.SetParent(scroll.content.transform, false);
        return newCell;
    }

    /// <summary>
    /// Fills the cell from row j, moves it to that row's position and rebinds both tap handlers,
    /// since pooled cells move between rows.
    /// </summary>
    void setReviewData(ReviewCell cell, int j)
    {
        cell.setReviewData(j, reviewsList[j]);
        cell.rt.anchoredPosition = new Vector2(0f, reviewsList[j].posY);

        cell.setCommentDelegate(() => {
            // For closed comments that exist on the server, the first page is fetched and opened
            // before the comment popup shows. Otherwise the popup opens at once.
            if (!cell.rcd.isActive && cell.rcd.rd.comments != 0)
            {
                Loader.Push();
                ServerConnector.getComments(reviewsList[j].rd.id, 0, (comments) => {

                    Loader.Pull();
                    cell.rcd.comments = comments;
                    cell.rcd.isActive = true;
                    recomputePositions();
                    cell.showComments();
                    CommentSendPopup.push().setReviewId(cell.rcd.rd.id, drugData.DrugId, (sender, text) => {
                        // A sent comment is added locally at the top and the comments are opened
                        // without asking the server again; the layout is redone for the new
                        // height.
                        cell.rcd.rd.increaseCommentsCont();

                        if(cell.rcd.comments == null)
                        {
                            cell.rcd.comments = new List<CommentData>();
                        }
                        
                        cell.rcd.isActive = true;
                        cell.rcd.comments.Insert(0, new CommentData(Saves.userId, sender, text));
                        recomputePositions();
                    });
                });
            }
            else
            {
                CommentSendPopup.push().setReviewId(cell.rcd.rd.id, drugData.DrugId, (sender, text) => {
                    cell.rcd.rd.increaseCommentsCont();

                    if (cell.rcd.comments == null)
                    {
                        cell.rcd.comments = new List<CommentData>();
                    }

                    cell.rcd.isActive = true;
                    cell.rcd.comments.Insert(0, new CommentData(Saves.userId, sender, text));
                    recomputePositions();
                });
            }
        });
        cell.setBottomArrowDelegate(() => {
            // A review with no comments ignores the arrow.
            if(cell.rcd.rd.comments == 0)
            {
                return;
            }

            // The first tap fetches comment page 0 before toggling; later taps only toggle the
            // already loaded list.
            if (cell.rcd.comments == null)
            {
                Loader.Push();
                ServerConnector.getComments(reviewsList[j].rd.id, 0, (comments) => {
                    Loader.Pull();
                    cell.rcd.comments = comments;
                    cell.rcd.isActive = !cell.rcd.isActive;
                    recomputePositions();
                    if (cell.rcd.isActive)
                    {
                        cell.showComments();
                    }
                    else
                    {
                        cell.hideComments();
                    }
                });
            }
            else
            {
                cell.rcd.isActive = !cell.rcd.isActive;
                recomputePositions();
                if (cell.rcd.isActive)
                {
                    cell.showComments();
                }
                else
                {
                    cell.hideComments();
                }
            }
        });
    }

    /// <summary>
    /// Called by name through Invoke, so it must keep this name. It fetches the user's review again
    /// to learn the server id of a review just added, and refreshes the drug's review data.
    /// </summary>
    void updateReviewsData()
    {
        Debug.Log("updateReviewsData");
        loadMyReview(null);
        drugInfoWin.loadReviewData();
    }

    void loadMyReview(EventDelegateReview del)
    {
        ServerConnector.getMyReview(drugData.DrugId, (_myReview) => {
            // An existing object is filled in place rather than replaced, so other holders of the
            // same reference see the new data.
            if(myReview == null)
            {
                myReview = _myReview;
            }
            else
            {
                myReview.setData(_myReview);
            }
            
            Debug.Log("self review loaded _myReview.id = " + (_myReview != null ? _myReview.id.ToString() : "null"));
            Debug.Log("self review loaded myReview.id = " + (myReview != null ? myReview.id.ToString() : "null"));
            if (del != null)
            {
                del.Invoke(_myReview);
            }
        });
    }

    public void sendClicked()
    {
        // The popup gets the current own review, or null to add one. Its callback updates the list
        // before the server has answered.
        ReviewSendPopup.push().setReviewId(myReview, drugData.DrugId, (stars, sender, text) => {
            if (myReview == null)
            {
                myReview = new ReviewData(Saves.userId, stars, sender, text);
                // A new own review goes first at position 0; recomputePositions below shifts the
                // other rows down under it.
                reviewsList.Insert(0, new ReviewCellData(myReview, drugData.DrugId, 0));
            }
            else
            {
                myReview.setText(text);
                myReview.setGrade(stars);
            }

            // A review without a positive id has not yet been given one by the server, so after a
            // second the own review is fetched again. A review with an id only needs the drug's
            // review data reloaded.
            if (myReview.id <= 0)
            {
                Invoke("updateReviewsData", 1f);
            }
            else
            {
                drugInfoWin.Invoke("loadReviewData", 1f);
            }
            sendBtnLabel.text = Localization.localize("str_update_review");

            recomputePositions();
            NoticePopup.push().setContent(Localization.localize("str_review"), Localization.localize("str_thanks_for_review"), "thenks");
        });
    }

    public void inputFieldReturnClicked()
    {
        Debug.Log("inputFieldReturnClicked");
    }

    // Второй скролл вывода коментариев к обзору
    public void secondTabScrolled(Vector2 pos)
    {
        if (reviewsList.Count == 0)
        {
            return;
        }

        ReviewCell topCell = null, bottomCell = null;
        float upperPointY = float.MinValue, downPointY = float.MaxValue;

        // How far the content is scrolled down; rows with a posY in minus -curY begin at the
        // viewport top.
        float curY = scroll.content.anchoredPosition.y;

        List<CellBase> disactiveList = new List<CellBase>();
        foreach (CellBase cb in reviewListCells)
        {
            float vertPosition = cb.rt.anchoredPosition.y;
            if (vertPosition > upperPointY)
            {
                upperPointY = vertPosition;
                topCell = (ReviewCell)cb;
            }

            float height = reviewsList[cb.sortingIndex].getCellHeight();
            if (vertPosition - height < downPointY)
            {
                downPointY = vertPosition - height;
                bottomCell = (ReviewCell)cb;
            }

            // In downward distances a cell spans from -vertPosition to -vertPosition + height; it
            // stays if that span overlaps curY to curY plus the viewport height.
            if (-vertPosition + height >= curY && -vertPosition <= scroll.viewport.rect.height + curY)
            {
                continue;
            }

            // Выкидываем ячейку за экран
            disactiveList.Add(cb);
            reviewListCellsDisActive.Add(cb);

            cb.rt.anchoredPosition = new Vector2(-1000 - Utils.RandomValue(0, 200), - Utils.RandomValue(0, 200));
        }

        // Выкидываем
        foreach (CellBase cb in disactiveList)
        {
            reviewListCells.Remove(cb);
        }
        disactiveList.Clear();

        // Докладываем верхние, пока не закроют промежуток
        while (-upperPointY > curY && topCell.sortingIndex > 0)
        {
            ReviewCell cell = CreateReviewCell();
            setReviewData(cell, topCell.sortingIndex - 1);
            reviewListCells.Add(cell);
            topCell = cell;
            upperPointY = cell.rt.anchoredPosition.y;
        }

        // Докладываем нижние, пока не закроют промежуток
        while (downPointY > -curY - scroll.viewport.rect.height && bottomCell.sortingIndex < reviewsList.Count - 1)
        {
            ReviewCell cell = CreateReviewCell();
            setReviewData(cell, bottomCell.sortingIndex + 1);
            reviewListCells.Add(cell);
            bottomCell = cell;
            downPointY = cell.rt.anchoredPosition.y - reviewsList[cell.sortingIndex].getCellHeight();
        }

        // Подгрузка новых
        if(curY - 30 > scroll.content.sizeDelta.y - scroll.viewport.rect.height)
        {
            // One page is asked for at a time; scroll events before its answer ask for nothing.
            if (itsLastPage || pageLoading)
            {
                return;
            }

            page++;
            pageLoading = true;
            Loader.Push();
            ServerConnector.getReviews(drugData.DrugId, page, (reviews) => {
                pageLoading = false;
                if (reviews.Count < 20)
                {
                    itsLastPage = true;
                }
                // The user's own review is already shown first.
                reviews.RemoveAll(r => r.user_id == Saves.userId);
                addReviews(reviews);
                Loader.Pull();
            });
        }
    }
}
