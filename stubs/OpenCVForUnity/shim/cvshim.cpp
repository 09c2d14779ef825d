// Stand-in for OpenCVForUnity's native plug-in: a small C shim over Debian's OpenCV 4 for the C#
// stand-in next to it (stubs/OpenCVForUnity). Mats and classifiers cross as opaque pointers.
// Every function catches what OpenCV throws: it returns non-zero (or null) and keeps the message
// for cvshim_last_error() on the calling thread.
#include <opencv2/calib3d.hpp>
#include <opencv2/core.hpp>
#include <opencv2/imgcodecs.hpp>
#include <opencv2/imgproc.hpp>
#include <opencv2/objdetect.hpp>
#include <opencv2/video/tracking.hpp>

#include <cstring>
#include <exception>
#include <fstream>
#include <stdexcept>
#include <string>
#include <vector>

namespace
{
thread_local std::string lastError;

// Runs body; 0 when it went through, 1 with the message kept when it threw.
template <typename F>
int guard(F body)
{
    try
    {
        body();
        return 0;
    }
    catch (const cv::Exception& e)
    {
        lastError = e.what();
    }
    catch (const std::exception& e)
    {
        lastError = e.what();
    }
    catch (...)
    {
        lastError = "unknown native error";
    }
    return 1;
}

// As guard, for functions handing back a new object: null when it threw.
template <typename F>
void* guardNew(F body)
{
    void* result = nullptr;
    return guard([&] { result = body(); }) == 0 ? result : nullptr;
}

cv::Mat& M(void* p)
{
    if (p == nullptr)
    {
        throw std::invalid_argument("null Mat");
    }
    return *static_cast<cv::Mat*>(p);
}

cv::CascadeClassifier& C(void* p)
{
    if (p == nullptr)
    {
        throw std::invalid_argument("null CascadeClassifier");
    }
    return *static_cast<cv::CascadeClassifier*>(p);
}

cv::Scalar S(const double* s)
{
    return cv::Scalar(s[0], s[1], s[2], s[3]);
}

void setValue(uchar* p, int depth, double v)
{
    switch (depth)
    {
        case CV_8U: *p = cv::saturate_cast<uchar>(v); break;
        case CV_8S: *reinterpret_cast<schar*>(p) = cv::saturate_cast<schar>(v); break;
        case CV_16U: *reinterpret_cast<ushort*>(p) = cv::saturate_cast<ushort>(v); break;
        case CV_16S: *reinterpret_cast<short*>(p) = cv::saturate_cast<short>(v); break;
        case CV_32S: *reinterpret_cast<int*>(p) = cv::saturate_cast<int>(v); break;
        case CV_32F: *reinterpret_cast<float*>(p) = static_cast<float>(v); break;
        case CV_64F: *reinterpret_cast<double*>(p) = v; break;
        default: throw std::invalid_argument("unsupported Mat depth");
    }
}

double getValue(const uchar* p, int depth)
{
    switch (depth)
    {
        case CV_8U: return *p;
        case CV_8S: return *reinterpret_cast<const schar*>(p);
        case CV_16U: return *reinterpret_cast<const ushort*>(p);
        case CV_16S: return *reinterpret_cast<const short*>(p);
        case CV_32S: return *reinterpret_cast<const int*>(p);
        case CV_32F: return *reinterpret_cast<const float*>(p);
        case CV_64F: return *reinterpret_cast<const double*>(p);
        default: throw std::invalid_argument("unsupported Mat depth");
    }
}

void checkElement(const cv::Mat& m, int row, int col)
{
    if (m.dims > 2 || row < 0 || col < 0 || row >= m.rows || col >= m.cols)
    {
        throw std::out_of_range("Mat element (" + std::to_string(row) + ", " + std::to_string(col)
                                + ") is outside a " + std::to_string(m.rows) + "x"
                                + std::to_string(m.cols) + " Mat");
    }
}

void checkBytes(const cv::Mat& m, size_t bytes)
{
    if (m.dims > 2 || bytes != m.total() * m.elemSize())
    {
        throw std::invalid_argument("buffer of " + std::to_string(bytes) + " bytes does not fit a Mat of "
                                    + std::to_string(m.total() * m.elemSize()) + " bytes");
    }
}
}

extern "C"
{
const char* cvshim_last_error()
{
    return lastError.c_str();
}

// ---- Mat ----

void* cvshim_mat_new()
{
    return guardNew([] { return new cv::Mat(); });
}

void* cvshim_mat_new_size(int rows, int cols, int type)
{
    return guardNew([=] { return new cv::Mat(rows, cols, type); });
}

// A Mat sharing the pixels of m inside the rectangle.
void* cvshim_mat_new_roi(void* m, int x, int y, int width, int height)
{
    return guardNew([=] { return new cv::Mat(M(m), cv::Rect(x, y, width, height)); });
}

void* cvshim_mat_clone(void* m)
{
    return guardNew([=] { return new cv::Mat(M(m).clone()); });
}

int cvshim_mat_delete(void* m)
{
    return guard([=] { delete static_cast<cv::Mat*>(m); });
}

int cvshim_mat_info(void* m, int* rows, int* cols, int* type)
{
    return guard([=] {
        const cv::Mat& mat = M(m);
        *rows = mat.rows;
        *cols = mat.cols;
        *type = mat.type();
    });
}

int cvshim_mat_create(void* m, int rows, int cols, int type)
{
    return guard([=] { M(m).create(rows, cols, type); });
}

int cvshim_mat_set_to(void* m, const double* scalar)
{
    return guard([=] { M(m).setTo(S(scalar)); });
}

int cvshim_mat_convert_to(void* src, void* dst, int type)
{
    return guard([=] { M(src).convertTo(M(dst), type); });
}

// Writes count values channel by channel from (row, col) on, row after row, saturated to the
// Mat's depth.
int cvshim_mat_put(void* m, int row, int col, const double* values, int count)
{
    return guard([=] {
        cv::Mat& mat = M(m);
        checkElement(mat, row, col);
        const int cn = mat.channels();
        const int depth = mat.depth();
        const size_t size1 = mat.elemSize1();
        for (int i = 0; i < count; i++)
        {
            const long element = static_cast<long>(row) * mat.cols + col + i / cn;
            const int r = static_cast<int>(element / mat.cols);
            const int c = static_cast<int>(element % mat.cols);
            if (r >= mat.rows)
            {
                break;
            }
            setValue(mat.ptr(r, c) + (i % cn) * size1, depth, values[i]);
        }
    });
}

// The channel values of element (row, col); *count gets the number of channels.
int cvshim_mat_get(void* m, int row, int col, double* values, int capacity, int* count)
{
    return guard([=] {
        const cv::Mat& mat = M(m);
        checkElement(mat, row, col);
        const int cn = mat.channels();
        if (cn > capacity)
        {
            throw std::invalid_argument("too many channels");
        }
        const uchar* p = mat.ptr(row, col);
        for (int i = 0; i < cn; i++)
        {
            values[i] = getValue(p + i * mat.elemSize1(), mat.depth());
        }
        *count = cn;
    });
}

// Copies all elements, row after row, into dst (bytes must be total * elemSize).
int cvshim_mat_read(void* m, void* dst, size_t bytes)
{
    return guard([=] {
        const cv::Mat& mat = M(m);
        checkBytes(mat, bytes);
        const size_t rowBytes = mat.cols * mat.elemSize();
        for (int r = 0; r < mat.rows; r++)
        {
            std::memcpy(static_cast<uchar*>(dst) + r * rowBytes, mat.ptr(r), rowBytes);
        }
    });
}

// Copies src into all elements, row after row (bytes must be total * elemSize).
int cvshim_mat_write(void* m, const void* src, size_t bytes)
{
    return guard([=] {
        cv::Mat& mat = M(m);
        checkBytes(mat, bytes);
        const size_t rowBytes = mat.cols * mat.elemSize();
        for (int r = 0; r < mat.rows; r++)
        {
            std::memcpy(mat.ptr(r), static_cast<const uchar*>(src) + r * rowBytes, rowBytes);
        }
    });
}

// ---- core / imgproc ----

int cvshim_transpose(void* src, void* dst)
{
    return guard([=] { cv::transpose(M(src), M(dst)); });
}

int cvshim_flip(void* src, void* dst, int flipCode)
{
    return guard([=] { cv::flip(M(src), M(dst), flipCode); });
}

int cvshim_rectangle(void* m, double x1, double y1, double x2, double y2, const double* color, int thickness)
{
    return guard([=] {
        cv::rectangle(M(m), cv::Point(static_cast<int>(x1), static_cast<int>(y1)),
                      cv::Point(static_cast<int>(x2), static_cast<int>(y2)), S(color), thickness);
    });
}

int cvshim_circle(void* m, double x, double y, int radius, const double* color, int thickness)
{
    return guard([=] {
        cv::circle(M(m), cv::Point(static_cast<int>(x), static_cast<int>(y)), radius, S(color), thickness);
    });
}

int cvshim_cvt_color(void* src, void* dst, int code)
{
    return guard([=] { cv::cvtColor(M(src), M(dst), code); });
}

int cvshim_equalize_hist(void* src, void* dst)
{
    return guard([=] { cv::equalizeHist(M(src), M(dst)); });
}

int cvshim_resize(void* src, void* dst, double width, double height, double fx, double fy, int interpolation)
{
    return guard([=] {
        cv::resize(M(src), M(dst), cv::Size(static_cast<int>(width), static_cast<int>(height)), fx, fy,
                   interpolation);
    });
}

// Corners come back as an n x 1 CV_32SC2 Mat (rounded), as into OpenCV's MatOfPoint. A null
// mask means none.
int cvshim_good_features_to_track(void* image, void* corners, int maxCorners, double qualityLevel,
                                  double minDistance, void* mask, int blockSize, int useHarris, double k)
{
    return guard([=] {
        std::vector<cv::Point2f> found;
        cv::goodFeaturesToTrack(M(image), found, maxCorners, qualityLevel, minDistance,
                                mask != nullptr ? cv::_InputArray(M(mask)) : cv::_InputArray(cv::noArray()),
                                blockSize, useHarris != 0, k);
        std::vector<cv::Point> rounded;
        for (const cv::Point2f& p : found)
        {
            rounded.emplace_back(cvRound(p.x), cvRound(p.y));
        }
        M(corners) = cv::Mat(rounded, true);
    });
}

int cvshim_calc_optical_flow_pyr_lk(void* prevImg, void* nextImg, void* prevPts, void* nextPts, void* status,
                                    void* err)
{
    return guard([=] { cv::calcOpticalFlowPyrLK(M(prevImg), M(nextImg), M(prevPts), M(nextPts), M(status), M(err)); });
}

// ---- calib3d ----

int cvshim_solve_pnp(void* objectPoints, void* imagePoints, void* cameraMatrix, void* distCoeffs, void* rvec,
                     void* tvec, int* solved)
{
    return guard([=] {
        // OpenCV 4's iterative method needs six points to start from a non-planar model; with fewer,
        // EPnP gives the start and the iterative method refines it.
        bool guess = M(objectPoints).checkVector(3) < 6;
        if (guess)
            cv::solvePnP(M(objectPoints), M(imagePoints), M(cameraMatrix), M(distCoeffs), M(rvec), M(tvec), false,
                         cv::SOLVEPNP_EPNP);
        *solved = cv::solvePnP(M(objectPoints), M(imagePoints), M(cameraMatrix), M(distCoeffs), M(rvec), M(tvec), guess)
                      ? 1
                      : 0;
    });
}

int cvshim_rodrigues(void* src, void* dst)
{
    return guard([=] { cv::Rodrigues(M(src), M(dst)); });
}

// ---- objdetect ----

// A path that is empty or cannot be loaded gives an empty classifier, as OpenCV's does.
void* cvshim_cascade_new(const char* path)
{
    return guardNew([=] {
        auto* classifier = new cv::CascadeClassifier();
        try
        {
            if (path != nullptr && path[0] != '\0')
            {
                classifier->load(path);
            }
        }
        catch (...)
        {
            delete classifier;
            throw;
        }
        return classifier;
    });
}

int cvshim_cascade_delete(void* classifier)
{
    return guard([=] { delete static_cast<cv::CascadeClassifier*>(classifier); });
}

// Found rectangles come back as an n x 1 CV_32SC4 Mat, as into OpenCV's MatOfRect.
int cvshim_cascade_detect(void* classifier, void* image, void* objects, double scaleFactor, int minNeighbors,
                          int flags, double minWidth, double minHeight, double maxWidth, double maxHeight)
{
    return guard([=] {
        std::vector<cv::Rect> found;
        C(classifier).detectMultiScale(M(image), found, scaleFactor, minNeighbors, flags,
                                       cv::Size(static_cast<int>(minWidth), static_cast<int>(minHeight)),
                                       cv::Size(static_cast<int>(maxWidth), static_cast<int>(maxHeight)));
        M(objects) = cv::Mat(found, true);
    });
}

// ---- imgcodecs ----

// The image file as an RGBA Mat, row 0 on top; null (with the error) when it cannot be read.
void* cvshim_imread_rgba(const char* path)
{
    return guardNew([=] {
        cv::Mat bgr;
        if (std::ifstream(path).good())
        {
            bgr = cv::imread(path, cv::IMREAD_COLOR);
        }
        if (bgr.empty())
        {
            throw std::runtime_error(std::string("cannot read image file '") + path + "'");
        }
        auto* rgba = new cv::Mat();
        cv::cvtColor(bgr, *rgba, cv::COLOR_BGR2RGBA);
        return rgba;
    });
}
}
